using Zentevio.Core.ViewModels.Gallery;

namespace Zentevio.Core.ViewModels.Shop;

/// <summary>Input til "Opret vare". <see cref="Image"/> er den tilknyttede billedupload.</summary>
public sealed record NewProductInput(string Name, string Description, double Price, PendingUpload Image);
