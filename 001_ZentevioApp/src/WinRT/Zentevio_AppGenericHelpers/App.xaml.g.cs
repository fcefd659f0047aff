#pragma warning disable 1591
namespace WinRT.Zentevio_AppGenericHelpers
{
    using global::System;

    internal static class GlobalVtableLookup
    {
        [global::System.Runtime.CompilerServices.ModuleInitializer]
        internal static void InitializeGlobalVtableLookup()
        {
            ComWrappersSupport.RegisterTypeComInterfaceEntriesLookup(LookupVtableEntries);
            ComWrappersSupport.RegisterTypeRuntimeClassNameLookup(LookupRuntimeClassName);
        }

        private static global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] LookupVtableEntries(Type type)
        {
            var fullTypeName = type.ToString();

            switch (fullTypeName)
            {
                case "Zentevio.Core.ViewModels.Gallery.GalleryViewModel":
                case "Zentevio.Core.ViewModels.Onboarding.WelcomeViewModel":
                case "Zentevio.Core.ViewModels.Onboarding.JoinGroupViewModel":
                case "Zentevio.Core.ViewModels.Profile.ProfileViewModel":
                case "Zentevio.Core.ViewModels.Login.LoginViewModel":
                case "Zentevio.Core.ViewModels.Onboarding.CreateGroupViewModel":
                case "Zentevio.Core.ViewModels.Shell.ShellViewModel":
                case "Zentevio.Core.ViewModels.Teams.TeamsViewModel":
                case "Zentevio.Core.ViewModels.Documents.DocumentsViewModel":
                case "Zentevio.Core.ViewModels.Onboarding.GroupReadyViewModel":
                case "Zentevio.Core.ViewModels.Onboarding.BrowsePublicGroupsViewModel":
                case "Zentevio.Core.ViewModels.Members.MembersViewModel":
                case "Zentevio.Core.ViewModels.Dashboard.DashboardViewModel":
                case "Zentevio.Core.ViewModels.Onboarding.CreateFirstTeamViewModel":
                case "Zentevio.Core.ViewModels.Posts.PostsViewModel":
                case "Zentevio.Core.ViewModels.Onboarding.OnboardingChoiceViewModel":
                case "Zentevio.Core.ViewModels.Onboarding.ProfileCompletionViewModel":
                    return
                    [
                        new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID,
                            Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr
                        },
                    ];

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid":
                    return
                    [
                        new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.Microsoft.UI.Xaml.IUIElementOverridesMethods.IID,
                            Vtable = global::ABI.Microsoft.UI.Xaml.IUIElementOverridesMethods.AbiToProjectionVftablePtr
                        },
                        new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.Microsoft.UI.Composition.IAnimationObjectMethods.IID,
                            Vtable = global::ABI.Microsoft.UI.Composition.IAnimationObjectMethods.AbiToProjectionVftablePtr
                        },
                        new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.Microsoft.UI.Composition.IVisualElementMethods.IID,
                            Vtable = global::ABI.Microsoft.UI.Composition.IVisualElementMethods.AbiToProjectionVftablePtr
                        },
                        new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.Microsoft.UI.Composition.IVisualElement2Methods.IID,
                            Vtable = global::ABI.Microsoft.UI.Composition.IVisualElement2Methods.AbiToProjectionVftablePtr
                        },
                        new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.Microsoft.UI.Xaml.IFrameworkElementOverridesMethods.IID,
                            Vtable = global::ABI.Microsoft.UI.Xaml.IFrameworkElementOverridesMethods.AbiToProjectionVftablePtr
                        },
                        new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.Microsoft.UI.Xaml.Controls.IControlOverridesMethods.IID,
                            Vtable = global::ABI.Microsoft.UI.Xaml.Controls.IControlOverridesMethods.AbiToProjectionVftablePtr
                        },
                    ];

                case "Zentevio.Core.ViewModels.Shop.ShopViewModel":
                case "Zentevio.Core.ViewModels.TeamFund.TeamFundViewModel":
                case "Zentevio.Core.ViewModels.Finance.FinanceViewModel":
                case "Zentevio.Core.ViewModels.Administration.AdministrationViewModel":
                case "Zentevio.Core.ViewModels.Events.EventsViewModel":
                case "Zentevio.Core.ViewModels.Communication.ConversationsViewModel":
                case "Zentevio.Core.ViewModels.Activities.ActivitiesViewModel":
                    return
                    [
                        new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID,
                            Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr
                        },
                        new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.System.IDisposableMethods.IID,
                            Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr
                        },
                    ];

                case "System.Collections.Specialized.SingleItemReadOnlyList":
                case "System.Collections.Specialized.ReadOnlyList":
                    return
                    [
                        new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.System.Collections.IListMethods.IID,
                            Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr
                        },
                        new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.System.Collections.IEnumerableMethods.IID,
                            Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr
                        },
                    ];

                default:
                    return null;
            }
        }

        private static string LookupRuntimeClassName(Type type)
        {
            var fullTypeName = type.ToString();

            switch (fullTypeName)
            {
                case "Zentevio.Core.ViewModels.Gallery.GalleryViewModel":
                case "Zentevio.Core.ViewModels.Onboarding.WelcomeViewModel":
                case "Zentevio.Core.ViewModels.Onboarding.JoinGroupViewModel":
                case "Zentevio.Core.ViewModels.Profile.ProfileViewModel":
                case "Zentevio.Core.ViewModels.Shop.ShopViewModel":
                case "Zentevio.Core.ViewModels.TeamFund.TeamFundViewModel":
                case "Zentevio.Core.ViewModels.Finance.FinanceViewModel":
                case "Zentevio.Core.ViewModels.Login.LoginViewModel":
                case "Zentevio.Core.ViewModels.Onboarding.CreateGroupViewModel":
                case "Zentevio.Core.ViewModels.Shell.ShellViewModel":
                case "Zentevio.Core.ViewModels.Teams.TeamsViewModel":
                case "Zentevio.Core.ViewModels.Documents.DocumentsViewModel":
                case "Zentevio.Core.ViewModels.Administration.AdministrationViewModel":
                case "Zentevio.Core.ViewModels.Onboarding.GroupReadyViewModel":
                case "Zentevio.Core.ViewModels.Onboarding.BrowsePublicGroupsViewModel":
                case "Zentevio.Core.ViewModels.Events.EventsViewModel":
                case "Zentevio.Core.ViewModels.Members.MembersViewModel":
                case "Zentevio.Core.ViewModels.Dashboard.DashboardViewModel":
                case "Zentevio.Core.ViewModels.Onboarding.CreateFirstTeamViewModel":
                case "Zentevio.Core.ViewModels.Communication.ConversationsViewModel":
                case "Zentevio.Core.ViewModels.Posts.PostsViewModel":
                case "Zentevio.Core.ViewModels.Onboarding.OnboardingChoiceViewModel":
                case "Zentevio.Core.ViewModels.Onboarding.ProfileCompletionViewModel":
                case "Zentevio.Core.ViewModels.Activities.ActivitiesViewModel":
                    return "Microsoft.UI.Xaml.Data.INotifyPropertyChanged";

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid":
                    return "Microsoft.UI.Xaml.IUIElementOverrides";

                case "System.Collections.Specialized.SingleItemReadOnlyList":
                case "System.Collections.Specialized.ReadOnlyList":
                    return "Microsoft.UI.Xaml.Interop.IBindableVector";

                default:
                    return null;
            }
        }
    }
}

namespace WinRT.Zentevio_AppVtableClasses
{
    internal sealed class Zentevio_App_Views_Members_MembersPageWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces() =>
        [
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Xaml.IUIElementOverridesMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Xaml.IUIElementOverridesMethods.AbiToProjectionVftablePtr
            },
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Composition.IAnimationObjectMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Composition.IAnimationObjectMethods.AbiToProjectionVftablePtr
            },
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Composition.IVisualElementMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Composition.IVisualElementMethods.AbiToProjectionVftablePtr
            },
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Composition.IVisualElement2Methods.IID,
                Vtable = global::ABI.Microsoft.UI.Composition.IVisualElement2Methods.AbiToProjectionVftablePtr
            },
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Xaml.IFrameworkElementOverridesMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Xaml.IFrameworkElementOverridesMethods.AbiToProjectionVftablePtr
            },
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Xaml.Controls.IControlOverridesMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Xaml.Controls.IControlOverridesMethods.AbiToProjectionVftablePtr
            },
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Xaml.Controls.IPageOverridesMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Xaml.Controls.IPageOverridesMethods.AbiToProjectionVftablePtr
            },
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.AbiToProjectionVftablePtr
            },
        ];
    }
    internal sealed class Zentevio_App_Views_Activities_ActivitiesPage_ActivitiesPage_obj29_BindingsWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces() =>
        [
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Xaml.IDataTemplateExtensionMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Xaml.IDataTemplateExtensionMethods.AbiToProjectionVftablePtr
            },
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Xaml.Markup.IDataTemplateComponentMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IDataTemplateComponentMethods.AbiToProjectionVftablePtr
            },
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.AbiToProjectionVftablePtr
            },
        ];
    }
    internal sealed class Zentevio_App_MainWindowWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces() =>
        [
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.AbiToProjectionVftablePtr
            },
        ];
    }
    internal sealed class Zentevio_App_Zentevio_App_XamlTypeInfo_XamlSystemBaseTypeWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces() =>
        [
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Xaml.Markup.IXamlTypeMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IXamlTypeMethods.AbiToProjectionVftablePtr
            },
        ];
    }
    internal sealed class Zentevio_App_Zentevio_App_XamlTypeInfo_XamlMetaDataProviderWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces() =>
        [
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMetadataProviderMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMetadataProviderMethods.AbiToProjectionVftablePtr
            },
        ];
    }
    internal sealed class Zentevio_App_AppWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces() =>
        [
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Xaml.IApplicationOverridesMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Xaml.IApplicationOverridesMethods.AbiToProjectionVftablePtr
            },
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMetadataProviderMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMetadataProviderMethods.AbiToProjectionVftablePtr
            },
        ];
    }
    internal sealed class Zentevio_App_Controls_CachedImageWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces() =>
        [
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Xaml.IUIElementOverridesMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Xaml.IUIElementOverridesMethods.AbiToProjectionVftablePtr
            },
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Composition.IAnimationObjectMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Composition.IAnimationObjectMethods.AbiToProjectionVftablePtr
            },
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Composition.IVisualElementMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Composition.IVisualElementMethods.AbiToProjectionVftablePtr
            },
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Composition.IVisualElement2Methods.IID,
                Vtable = global::ABI.Microsoft.UI.Composition.IVisualElement2Methods.AbiToProjectionVftablePtr
            },
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Xaml.IFrameworkElementOverridesMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Xaml.IFrameworkElementOverridesMethods.AbiToProjectionVftablePtr
            },
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Xaml.Controls.IControlOverridesMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Xaml.Controls.IControlOverridesMethods.AbiToProjectionVftablePtr
            },
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.AbiToProjectionVftablePtr
            },
        ];
    }
    internal sealed class Zentevio_App_Zentevio_App_XamlTypeInfo_XamlMemberWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces() =>
        [
            new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
            {
                IID = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMemberMethods.IID,
                Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMemberMethods.AbiToProjectionVftablePtr
            },
        ];
    }
}

namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common
{
    internal class AutoInitialize
    {
        [global::System.Runtime.CompilerServices.ModuleInitializer]
        internal static void InitializeWindowsAppSDK()
        {
            Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS.AutoInitialize.AccessWindowsAppSDK();
        }
    }
}
namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    internal class AutoInitialize
    {
        internal static void AccessWindowsAppSDK()
        {
            System.Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY", System.AppContext.BaseDirectory);
            NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
        }
    }
} 
namespace Zentevio.App
{
    using global::Zentevio.Data.Firebase;
    using global::Microsoft.Extensions.DependencyInjection;
    using global::System.Net.Http;

    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IApplicationOverrides")]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.Zentevio_AppVtableClasses.Zentevio_App_AppWinRTTypeDetails))]
    public class App : global::Microsoft.UI.Xaml.Application, global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider
    {
        private global::Microsoft.UI.Xaml.Window _window;

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2607")]
        private bool _contentLoaded;

        /// <summary>
        /// Gets the generic host.
        /// </summary>
        public global::Microsoft.Extensions.Hosting.IHost Host { get; }

        /// <summary>
        /// Gets the <see cref="App"/> instance in the current application.
        /// </summary>
        public static new App Current => (App)global::Microsoft.UI.Xaml.Application.Current;

        /// <summary>
        /// Gets the main window for the application.
        /// </summary>
        public global::Microsoft.UI.Xaml.Window CurrentWindow { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="App"/> class.
        /// </summary>
        public App()
        {
            this.InitializeComponent();

            this.Host = global::Microsoft.Extensions.Hosting.Host.
                CreateDefaultBuilder().
                ConfigureServices((_, services) =>
                {
                    services.AddSingleton<global::Zentevio.Core.Abstractions.IGoogleAuthBroker>(sp =>
                        new global::Zentevio.App.Auth.SystemBrowserGoogleAuthBroker(
                            sp.GetRequiredService<global::Zentevio.Data.Firebase.Config.FirebaseOptions>(),
                            sp.GetRequiredService<global::System.Net.Http.IHttpClientFactory>().CreateClient()));
                    services.AddZentevioFirebaseServices(global::Zentevio.Data.Firebase.Config.FirebaseOptions.Windows);
                    services.AddSingleton<global::Zentevio.Core.Navigation.INavigationService, global::Zentevio.App.Navigation.FrameNavigationService>();
                    services.AddSingleton<global::Zentevio.Core.Abstractions.ILocalizationService, global::Zentevio.App.Localization.LocalizationService>();
                    services.AddSingleton<global::Zentevio.Core.Abstractions.IAppFlowCoordinator, global::Zentevio.Core.Coordination.AppFlowCoordinator>();
                    services.AddSingleton<global::Zentevio.Core.Stores.GroupSessionStore>();

                    services.AddTransient<global::Zentevio.Core.ViewModels.Login.LoginViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Shell.ShellViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Members.MembersViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Teams.TeamsViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.TeamFund.TeamFundViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Dashboard.DashboardViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Profile.ProfileViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Activities.ActivitiesViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Events.EventsViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Posts.PostsViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Communication.ConversationsViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Gallery.GalleryViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Documents.DocumentsViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Finance.FinanceViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Shop.ShopViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Administration.AdministrationViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Onboarding.WelcomeViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Onboarding.ProfileCompletionViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Onboarding.OnboardingChoiceViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Onboarding.CreateGroupViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Onboarding.CreateFirstTeamViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Onboarding.JoinGroupViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Onboarding.BrowsePublicGroupsViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Onboarding.GroupReadyViewModel>();
                }).
                Build();

            // Resolve once so the localization service is created before any XAML renders.
            this.Host.Services.GetRequiredService<global::Zentevio.Core.Abstractions.ILocalizationService>();
        }

        /// <summary>
        /// Invoked when the application is launched.
        /// </summary>
        /// <param name="args">Contains launch details.</param>
        protected override void OnLaunched(global::Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
        {
            this._window = new MainWindow();
            this.CurrentWindow = this._window;
            this._window.Activate();
        }

        /// <summary>
        /// InitializeComponent()
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2607")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///App.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator);
        }
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2607")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        private global::Zentevio.App.Zentevio_App_XamlTypeInfo.XamlMetaDataProvider _AppProvider
        {
            get
            {
                if (__appProvider == null)
                {
                    __appProvider = new global::Zentevio.App.Zentevio_App_XamlTypeInfo.XamlMetaDataProvider();
                }
                return __appProvider;
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2607")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlType(global::System.Type type)
        {
            return _AppProvider.GetXamlType(type);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2607")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlType(string fullName)
        {
            return _AppProvider.GetXamlType(fullName);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2607")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.XmlnsDefinition[] GetXmlnsDefinitions()
        {
            return _AppProvider.GetXmlnsDefinitions();
        }
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2607")]
        private global::Zentevio.App.Zentevio_App_XamlTypeInfo.XamlMetaDataProvider __appProvider;
    }
}
