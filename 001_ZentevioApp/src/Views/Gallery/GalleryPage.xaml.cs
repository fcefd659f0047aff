/*
 * Code-behind for a gallery page that takes a GalleryViewModel from the app's service container,
 * copies its folders, the open folder's items, upload state and error message into named controls,
 * and turns clicks into view-model commands. Change notifications from the view model and its
 * Session are queued onto the page's DispatcherQueue before any control is touched. Choosing a
 * folder sets ViewModel.SelectedFolder, and the change notification for that property then
 * rebuilds the item grid. For an upload, the page reads the picked file into bytes and passes
 * them, with a content type, to the upload command.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zentevio.App.Localization;
using Zentevio.Core.ViewModels.Gallery;
using Zentevio.Core.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace Zentevio.App.Views.Gallery;

public sealed partial class GalleryPage : Page
{
	public GalleryViewModel ViewModel { get; }

	/// <summary>Set while the folder list is rebuilt, so clearing its selection doesn't close the open folder.</summary>
	private bool _isRefreshingFolders;

	public GalleryPage()
	{
		ViewModel = App.Current.Host.Services.GetRequiredService<GalleryViewModel>();
		InitializeComponent();

		ViewModel.PropertyChanged += ViewModel_PropertyChanged;
		// Any Session property change, whatever its name, rebuilds the folder list; the work is
		// queued on the dispatcher rather than run inline.
		ViewModel.Session.PropertyChanged += (_, _) =>
			DispatcherQueue.TryEnqueue(RefreshFolders);

		// The first fill runs directly because no notification has fired yet.
		RefreshFolders();
		RefreshItems();
	}

	private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		// The queued body reads ViewModel values when it runs, not when the event fired; property
		// names not listed below are ignored.
		DispatcherQueue.TryEnqueue(() =>
		{
			switch (e.PropertyName)
			{
				case nameof(GalleryViewModel.SelectedFolder):
					RefreshItems();
					break;
				case nameof(GalleryViewModel.IsUploading):
					UploadingRing.IsActive = ViewModel.IsUploading;
					UploadingRing.Visibility = ViewModel.IsUploading ? Visibility.Visible : Visibility.Collapsed;
					UploadButton.IsEnabled = !ViewModel.IsUploading;
					break;
				case nameof(GalleryViewModel.ErrorMessage):
					ErrorText.Text = ViewModel.ErrorMessage ?? string.Empty;
					ErrorText.Visibility = string.IsNullOrEmpty(ViewModel.ErrorMessage)
						? Visibility.Collapsed : Visibility.Visible;
					break;
			}
		});
	}

	private void RefreshFolders()
	{
		// A new source clears the selection; the open folder is selected again.
		var folders = ViewModel.SortedFolders;
		_isRefreshingFolders = true;
		FoldersListView.ItemsSource = folders;
		// Matching is by Id, so a rebuilt folder object with the same Id is still selected; if
		// nothing matches or no folder is open, the selection becomes null.
		FoldersListView.SelectedItem = folders.FirstOrDefault(f => f.Id == ViewModel.SelectedFolder?.Id);
		_isRefreshingFolders = false;
	}

	private void RefreshItems()
	{
		var folder = ViewModel.SelectedFolder;
		FolderTitleText.Text = folder?.Name ?? string.Empty;
		UploadButton.Visibility = folder is null ? Visibility.Collapsed : Visibility.Visible;
		EmptyFolderText.Visibility = folder is null ? Visibility.Visible : Visibility.Collapsed;
		ItemsGridView.Visibility = folder is null ? Visibility.Collapsed : Visibility.Visible;
		// The source is set even when no folder is open; the grid is then only hidden.
		ItemsGridView.ItemsSource = ViewModel.ItemsInSelectedFolder;
	}

	private void FoldersListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (_isRefreshingFolders) return;
		// An empty selection sets SelectedFolder to null, which closes the open folder.
		ViewModel.SelectedFolder = FoldersListView.SelectedItem as GalleryFolder;
	}

	private async void CreateFolderButton_Click(object sender, RoutedEventArgs e)
	{
		var textBox = new TextBox { PlaceholderText = Localize.Get("AutoCs_Views_Gallery_GalleryPage_xaml_cs_cudvq3", "Mappenavn") };
		var dialog = new ContentDialog
		{
			XamlRoot = XamlRoot,
			Title = Localize.Get("AutoCs_Views_Gallery_GalleryPage_xaml_cs_lpkra3", "Ny mappe"),
			Content = textBox,
			PrimaryButtonText = Localize.Get("AutoCs_Views_Gallery_GalleryPage_xaml_cs_3lny3d", "Opret"),
			CloseButtonText = Localize.Get("AutoCs_Views_Gallery_GalleryPage_xaml_cs_g688h6", "Annullér"),
			DefaultButton = ContentDialogButton.Primary,
		};

		// A blank or whitespace-only name is dropped without a message; other text reaches the
		// command untrimmed.
		if (await dialog.ShowAsync() == ContentDialogResult.Primary
			&& !string.IsNullOrWhiteSpace(textBox.Text))
		{
			ViewModel.CreateFolderCommand.Execute(textBox.Text);
		}
	}

	private async void UploadButton_Click(object sender, RoutedEventArgs e)
	{
		if (ViewModel.SelectedFolder is null)
			return;

		var window = App.Current.CurrentWindow;
		if (window is null)
			return;

		var picker = new FileOpenPicker();
		// A desktop picker needs its owner window handle before it can be shown.
		InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(window));
		picker.FileTypeFilter.Add(".jpg");
		picker.FileTypeFilter.Add(".jpeg");
		picker.FileTypeFilter.Add(".png");
		picker.ViewMode = PickerViewMode.Thumbnail;

		var file = await picker.PickSingleFileAsync();
		if (file is null)
			return;

		var buffer = await FileIO.ReadBufferAsync(file);
		// The whole file is loaded into memory, with no size limit here.
		var bytes = buffer.ToArray();

		// An empty content type falls back to image/jpeg, even for a .png file.
		var contentType = string.IsNullOrEmpty(file.ContentType) ? "image/jpeg" : file.ContentType;
		ViewModel.UploadPhotoCommand.Execute(new PendingUpload(bytes, contentType));
	}

	private void DeleteItem_Click(object sender, RoutedEventArgs e)
	{
		if (((FrameworkElement)sender).Tag is not GalleryItem item)
			return;

		ViewModel.DeleteItemCommand.Execute(item);
	}

	private void ReactionEmoji_Click(object sender, RoutedEventArgs e)
	{
		// The button needs a string Content (the emoji) and a GalleryItem Tag; both go to the
		// command as one tuple.
		if (sender is not Button { Content: string emoji, Tag: GalleryItem item })
			return;

		ViewModel.ToggleReactionCommand.Execute((item, emoji));
	}
}
