/*
 * Runs two clients on one project, a treasurer and an ordinary member, each with its own shop view
 * model. It checks that the treasurer's product edits and activation toggles reach the member's
 * list through the shared database.
 */
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Shop;
using Zentevio.Tests.Support;

namespace Zentevio.Tests.Jobs;

public class ShopTests
{
    [Fact]
    public async Task A_finance_manager_edits_retires_and_reactivates_a_product_and_members_see_active_ones_only()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        await app.Seed("products/shirt", new ShopProduct { Name = "Trøje", Description = "Hjemme", Price = 199, Active = true, Images = ["https://img/1"] });
        await app.OpenGroupAsync(uid, new Member { Name = "Anna", Title = "treasurer" });
        // A TestApp built from another shares its database and accounts but signs in its own user.
        using var device = new TestApp(app);
        var memberUid = await device.SignUpAsync("bo@example.dk");
        await device.OpenGroupAsync(memberUid, new Member { Name = "Bo" });
        using var shop = app.Get<ShopViewModel>();
        using var memberShop = device.Get<ShopViewModel>();
        // Both lists start with the single seeded active product.
        await TestApp.Until(() => shop.Products.Count == 1 && memberShop.Products.Count == 1);

        // The name is sent padded with spaces and arrives trimmed, and a null last argument leaves
        // the cover image unchanged.
        await shop.UpdateProductCommand.ExecuteAsync(new UpdateProductInput("shirt", " Trøje 2026 ", "Ude", 249, null));
        await TestApp.Until(() => memberShop.Products.Single().Name == "Trøje 2026");
        var product = memberShop.Products.Single();
        Assert.Equal(("Ude", 249.0, "https://img/1"), (product.Description, product.Price, product.CoverImageUrl));

        // The same command toggles: the first call retires the product, hiding it from the member
        // while the treasurer still sees it as inactive, and the second call restores it.
        await shop.SetProductActiveCommand.ExecuteAsync(shop.Products.Single());
        await TestApp.Until(() => memberShop.Products.Count == 0 && !shop.Products.Single().Active);
        await shop.SetProductActiveCommand.ExecuteAsync(shop.Products.Single());
        await TestApp.Until(() => memberShop.Products.Count == 1 && shop.Products.Single().Active);
        Assert.Null(shop.ErrorMessage);
    }
}
