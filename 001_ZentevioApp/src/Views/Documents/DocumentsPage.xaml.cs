/*
 * Shows document folders and the documents in the selected folder, and lets users who can manage
 * create folders and upload files. The view model comes from the app's service container. Its
 * property changes are moved onto the UI thread and turned into control updates. Session changes
 * rebuild the folder list, which then refreshes the document list. A folder the user picks goes
 * back into the view model and returns as a SelectedFolder change that reloads the documents.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Zentevio.Core.ViewModels.Documents;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace Zentevio.App.Views.Documents;

public sealed partial class DocumentsPage : Page
{
    public DocumentsViewModel ViewModel { get; }

    /// <summary>Set while the folder list is rebuilt, so clearing its selection doesn't close the open folder.</summary>
    private bool _isRefreshingFolders;

    public DocumentsPage()
    {
        ViewModel = App.Current.Host.Services.GetRequiredService<DocumentsViewModel>();
        InitializeComponent();
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        // TryEnqueue runs the rebuild on the page's dispatcher thread, whichever thread raises the
        // session event.
        ViewModel.Session.PropertyChanged += (_, _) => DispatcherQueue.TryEnqueue(RefreshFolders);
        RefreshFolders();
        RefreshDocuments();
    }

    private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Any property name other than the three handled below is ignored.
        DispatcherQueue.TryEnqueue(() =>
        {
            switch (e.PropertyName)
            {
                case nameof(DocumentsViewModel.SelectedFolder):
                    RefreshDocuments();
                    break;
                case nameof(DocumentsViewModel.IsUploading):
                    UploadingRing.IsActive = ViewModel.IsUploading;
                    UploadingRing.Visibility = ViewModel.IsUploading ? Visibility.Visible : Visibility.Collapsed;
                    UploadButton.IsEnabled = !ViewModel.IsUploading;
                    break;
                case nameof(DocumentsViewModel.ErrorMessage):
                    ErrorText.Text = ViewModel.ErrorMessage ?? string.Empty;
                    ErrorText.Visibility = string.IsNullOrEmpty(ViewModel.ErrorMessage) ? Visibility.Collapsed : Visibility.Visible;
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
        // If no listed folder has the open folder's Id, or none is open, the selection becomes
        // null. The guard flag keeps that null from reaching the view model.
        FoldersListView.SelectedItem = folders.FirstOrDefault(f => f.Id == ViewModel.SelectedFolder?.Id);
        _isRefreshingFolders = false;
        CreateFolderButton.Visibility = ViewModel.CanManage ? Visibility.Visible : Visibility.Collapsed;
        // Called here because CanManage or the open folder may have changed with the session.
        RefreshDocuments();
    }

    private void RefreshDocuments()
    {
        // Without a selected folder, the fixed fallback title is shown.
        FolderTitleText.Text = ViewModel.SelectedFolder?.Name ?? "Ikke i en mappe";
        UploadButton.Visibility = ViewModel.CanManage ? Visibility.Visible : Visibility.Collapsed;
        DocumentsListView.ItemsSource = ViewModel.DocumentsInSelectedFolder;
    }

    private void FoldersListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isRefreshingFolders) return;
        // A cleared selection sets SelectedFolder to null. The resulting PropertyChanged then
        // reloads the documents.
        ViewModel.SelectedFolder = FoldersListView.SelectedItem as Core.Models.DocumentFolder;
    }

    private async void CreateFolderButton_Click(object sender, RoutedEventArgs e)
    {
        var box = new TextBox
        {
            PlaceholderText = Localization.Localize.Get("AutoCs_Views_Documents_DocumentsPage_xaml_cs_cudvq3", "Mappenavn"),
        };
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = Localization.Localize.Get("AutoCs_Views_Documents_DocumentsPage_xaml_cs_lpkra3", "Ny mappe"),
            Content = box,
            PrimaryButtonText = Localization.Localize.Get("AutoCs_Views_Documents_DocumentsPage_xaml_cs_3lny3d", "Opret"),
            CloseButtonText = Localization.Localize.Get("AutoCs_Views_Documents_DocumentsPage_xaml_cs_g688h6", "Annullér"),
            DefaultButton = ContentDialogButton.Primary,
        };
        var result = await dialog.ShowAsync();

        // Cancelling, or entering an empty or whitespace-only name, does nothing. Any other text
        // is passed on untrimmed.
        if (result == ContentDialogResult.Primary && !string.IsNullOrWhiteSpace(box.Text))
            ViewModel.CreateFolderCommand.Execute(box.Text);
    }

    private async void UploadButton_Click(object sender, RoutedEventArgs e)
    {
        // Without a current window the picker has no owner, so the upload is silently skipped.
        if (App.Current.CurrentWindow is not { } window)
            return;
        var picker = new FileOpenPicker();
        // In a desktop WinUI app the picker must be tied to a window handle before it is shown.
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(window));
        picker.FileTypeFilter.Add(".pdf");
        picker.FileTypeFilter.Add(".doc");
        picker.FileTypeFilter.Add(".docx");
        picker.ViewMode = PickerViewMode.List;

        var file = await picker.PickSingleFileAsync();
        if (file is null)
            return;

        // The whole file is read into memory before the upload command runs.
        var buffer = await FileIO.ReadBufferAsync(file);
        var bytes = buffer.ToArray();
        // If the file has no reported content type, the generic binary type is sent instead.
        var contentType = string.IsNullOrEmpty(file.ContentType) ? "application/octet-stream" : file.ContentType;
        ViewModel.UploadDocumentCommand.Execute(new PendingDocumentUpload(file.Name, bytes, contentType));
    }

    private async void OpenDocument_Click(object sender, RoutedEventArgs e)
    {
        // Only an element whose Tag is a document with an absolute URL opens anything. Relative or
        // malformed URLs are ignored.
        if (sender is FrameworkElement { Tag: Core.Models.GroupDocument doc } && Uri.TryCreate(doc.Url, UriKind.Absolute, out var uri))
            await Windows.System.Launcher.LaunchUriAsync(uri);
    }

    private void DeleteDocument_Click(object sender, RoutedEventArgs e)
    {
        // The button's Tag carries the document to delete. It is passed to the command as-is.
        if (sender is FrameworkElement { Tag: Core.Models.GroupDocument doc })
            ViewModel.DeleteDocumentCommand.Execute(doc);
    }
}
