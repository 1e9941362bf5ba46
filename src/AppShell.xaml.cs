/*
 * Builds the shell's whole interface in code: shared styles and flyout visual states, a themed
 * header and footer, and the navigation items. FindResource resolves colours, and ThemeBinding
 * turns light/dark pairs into bindings that setters can hold.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace AlreBex;

public partial class AppShell : Shell
{
    private Image HeaderImage;
    private FlyoutItem DictationItem;
    private FlyoutItem SitesItem;
    private MenuItem SettingsItem;
    private Button AboutButton;
    private Label VersionNumber;
    private Label VersionChannel;
    private Button ModeButton;

    /// <summary>
    /// Resources is assigned before any FindResource call, so keys added earlier in this method
    /// resolve locally; the rest fall through to the application's resources.
    /// </summary>
    [MemberNotNull(nameof(HeaderImage))]
    [MemberNotNull(nameof(DictationItem))]
    [MemberNotNull(nameof(SitesItem))]
    [MemberNotNull(nameof(SettingsItem))]
    [MemberNotNull(nameof(AboutButton))]
    [MemberNotNull(nameof(VersionNumber))]
    [MemberNotNull(nameof(VersionChannel))]
    [MemberNotNull(nameof(ModeButton))]
    private void InitializeComponent()
    {
        var resources = new ResourceDictionary();
        Resources = resources;

        var baseStyle = new Style(typeof(Element));
        baseStyle.Setters.Add(new Setter { Property = Shell.BackgroundColorProperty, Value = FindResource("Primary") });
        baseStyle.Setters.Add(new Setter { Property = Shell.ForegroundColorProperty, Value = Colors.White });
        baseStyle.Setters.Add(new Setter { Property = Shell.TitleColorProperty, Value = Colors.White });
        baseStyle.Setters.Add(new Setter { Property = Shell.DisabledColorProperty, Value = Color.FromArgb("#B4FFFFFF") });
        baseStyle.Setters.Add(new Setter { Property = Shell.UnselectedColorProperty, Value = Color.FromArgb("#95FFFFFF") });
        baseStyle.Setters.Add(new Setter { Property = Shell.TabBarBackgroundColorProperty, Value = FindResource("Primary") });
        baseStyle.Setters.Add(new Setter { Property = Shell.TabBarForegroundColorProperty, Value = Colors.White });
        baseStyle.Setters.Add(new Setter { Property = Shell.TabBarUnselectedColorProperty, Value = Color.FromArgb("#95FFFFFF") });
        baseStyle.Setters.Add(new Setter { Property = Shell.TabBarTitleColorProperty, Value = Colors.White });
        resources.Add("BaseStyle", baseStyle);

        resources.Add(new Style(typeof(TabBar)) { BasedOn = baseStyle });
        resources.Add(new Style(typeof(FlyoutItem)) { BasedOn = baseStyle });

        var flyoutItemLabelStyle = new Style(typeof(Label)) { Class = "FlyoutItemLabelStyle" };
        flyoutItemLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Colors.White });
        resources.Add(flyoutItemLabelStyle);

        // Flyout item layout
        var flyoutItemLayoutStyle = new Style(typeof(Layout)) { Class = "FlyoutItemLayoutStyle", ApplyToDerivedTypes = true };
        flyoutItemLayoutStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 60d });
        flyoutItemLayoutStyle.Setters.Add(new Setter { TargetName = "FlyoutItemLabel", Property = Label.FontSizeProperty, Value = 18d });
        flyoutItemLayoutStyle.Setters.Add(new Setter { TargetName = "FlyoutItemLabel", Property = Label.FontFamilyProperty, Value = "OpenSansSemiBold" });

        var itemNormalState = new VisualState { Name = "Normal" };
        var isTransparentPlatform = DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.iOS;
        itemNormalState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = isTransparentPlatform ? Colors.Transparent : null });
        var itemNormalText = new Setter { TargetName = "FlyoutItemLabel", Property = Label.TextColorProperty };
        itemNormalText.Value = ThemeBinding(itemNormalText, FindResource("LightShellText"), FindResource("DarkShellText"));
        itemNormalState.Setters.Add(itemNormalText);

        var itemSelectedState = new VisualState { Name = "Selected" };
        itemSelectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromArgb("#33385992") });
        var itemSelectedText = new Setter { TargetName = "FlyoutItemLabel", Property = Label.TextColorProperty };
        itemSelectedText.Value = ThemeBinding(itemSelectedText, FindResource("LightTextPrimaryColor"), FindResource("DarkTextPrimaryColor"));
        itemSelectedState.Setters.Add(itemSelectedText);

        var itemStates = new VisualStateGroup { Name = "CommonStates" };
        itemStates.States.Add(itemNormalState);
        itemStates.States.Add(itemSelectedState);
        var itemStateGroups = new VisualStateGroupList();
        itemStateGroups.Add(itemStates);
        flyoutItemLayoutStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = itemStateGroups });
        resources.Add(flyoutItemLayoutStyle);

        // Menu item layout
        var menuItemLayoutStyle = new Style(typeof(Layout)) { Class = "MenuItemLayoutStyle", ApplyToDerivedTypes = true };

        var menuNormalState = new VisualState { Name = "Normal" };
        var menuNormalText = new Setter { TargetName = "FlyoutItemLabel", Property = Label.TextColorProperty };
        menuNormalText.Value = ThemeBinding(menuNormalText, FindResource("LightTextPrimaryColor"), FindResource("DarkTextPrimaryColor"));
        menuNormalState.Setters.Add(menuNormalText);
        menuNormalState.Setters.Add(new Setter { TargetName = "FlyoutItemLabel", Property = Label.FontFamilyProperty, Value = "OpenSansSemiBold" });

        var menuStates = new VisualStateGroup { Name = "CommonStates" };
        menuStates.States.Add(menuNormalState);
        var menuStateGroups = new VisualStateGroupList();
        menuStateGroups.Add(menuStates);
        menuItemLayoutStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = menuStateGroups });
        resources.Add(menuItemLayoutStyle);

        // Shell
        Title = "AlreBex";
        FlyoutBehavior = FlyoutBehavior.Flyout;
        this.SetAppTheme<object>(Shell.FlyoutBackgroundColorProperty, FindResource("LightBackgroundPrimaryColor"), FindResource("DarkBackgroundPrimaryColor"));
        PropertyChanged += Shell_PropertyChanged;
        SetValue(Shell.BackgroundColorProperty, FindResource("Primary"));
        FlyoutVerticalScrollMode = ScrollMode.Auto;
        SetValue(Routing.RouteProperty, "");
        Resources = resources;

        // Flyout header
        var header = new Grid
        {
            BackgroundColor = Colors.Transparent,
            HeightRequest = 150d
        };

        HeaderImage = new Image
        {
            Aspect = Aspect.AspectFit,
            Opacity = 0.8,
            Margin = new Thickness(20d)
        };
        HeaderImage.SetAppTheme<ImageSource>(Image.SourceProperty, "alrebex_light.png", "alrebex_dark.png");
        header.Children.Add(HeaderImage);

        header.Children.Add(new Label
        {
            Text = "DrateVel",
            FontFamily = "OpenSansSemiBold",
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(0d, 0d, 25d, 0d)
        });
        FlyoutHeader = header;

        // Flyout footer
        var footer = new VerticalStackLayout();
        var footerGrid = new Grid { Padding = new Thickness(15d, 10d) };
        footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        AboutButton = new Button
        {
            HeightRequest = 32d,
            WidthRequest = 32d,
            Padding = new Thickness(1d),
            Background = Brush.Transparent,
            HorizontalOptions = LayoutOptions.End
        };
        Grid.SetColumn(AboutButton, 0);
        AboutButton.Clicked += OnAboutItemClicked;
        var aboutIcon = new FontImageSource { FontFamily = "FAS", Glyph = "\uF05A" };
        aboutIcon.SetAppTheme<object>(FontImageSource.ColorProperty, FindResource("LightTextPrimaryColor"), FindResource("DarkTextPrimaryColor"));
        AboutButton.ImageSource = aboutIcon;
        footerGrid.Children.Add(AboutButton);

        var versionLayout = new VerticalStackLayout { HorizontalOptions = LayoutOptions.Center };
        Grid.SetColumn(versionLayout, 1);
        VersionNumber = new Label
        {
            Text = "0.3.2.6",
            HorizontalOptions = LayoutOptions.Center
        };
        versionLayout.Children.Add(VersionNumber);
        VersionChannel = new Label
        {
            Text = "Release",
            FontFamily = "OpenSansSemiBold",
            HorizontalOptions = LayoutOptions.Center
        };
        versionLayout.Children.Add(VersionChannel);
        footerGrid.Children.Add(versionLayout);

        ModeButton = new Button
        {
            HeightRequest = 32d,
            WidthRequest = 32d,
            Background = Brush.Transparent,
            HorizontalOptions = LayoutOptions.End
        };
        Grid.SetColumn(ModeButton, 2);
        ModeButton.SetAppTheme(Button.PaddingProperty, new Thickness(0d), new Thickness(0d));
        ModeButton.Clicked += Handle_ModeChange;
        var modeIcon = new FontImageSource { FontFamily = "FAS" };
        modeIcon.SetAppTheme(FontImageSource.GlyphProperty, "\uF186", "\uF185");
        modeIcon.SetAppTheme<object>(FontImageSource.ColorProperty, FindResource("LightTextPrimaryColor"), FindResource("DarkTextPrimaryColor"));
        ModeButton.ImageSource = modeIcon;
        footerGrid.Children.Add(ModeButton);

        footer.Children.Add(footerGrid);
        FlyoutFooter = footer;

        // Dictations
        DictationItem = new FlyoutItem { Title = "Dictées" };
        var dictationIcon = new FontImageSource { FontFamily = "FAS", Glyph = "\uF1C7" };
        dictationIcon.SetAppTheme<object>(FontImageSource.ColorProperty, FindResource("LightShellText"), FindResource("DarkShellText"));
        DictationItem.Icon = dictationIcon;
        DictationItem.Items.Add(new ShellContent
        {
            Route = "DictationsPage",
            ContentTemplate = new DataTemplate(typeof(DictationsPage))
        });
        Items.Add(DictationItem);

        // Sites and workflow
        SitesItem = new FlyoutItem { Title = "Sites et workflow" };
        var sitesIcon = new FontImageSource { FontFamily = "FAS", Glyph = "\uF1AD" };
        sitesIcon.SetAppTheme<object>(FontImageSource.ColorProperty, FindResource("LightShellText"), FindResource("DarkShellText"));
        SitesItem.Icon = sitesIcon;
        SitesItem.Items.Add(new ShellContent
        {
            Route = "SitesPage",
            ContentTemplate = new DataTemplate(typeof(SitesPage))
        });
        Items.Add(SitesItem);

        // Settings
        SettingsItem = new MenuItem { Text = "Paramètres" };
        SettingsItem.Clicked += OnSettingsClicked;
        var settingsIcon = new FontImageSource { FontFamily = "FAS", Glyph = "\uF013" };
        settingsIcon.SetAppTheme<object>(FontImageSource.ColorProperty, FindResource("LightShellText"), FindResource("DarkShellText"));
        SettingsItem.IconImageSource = settingsIcon;
        Items.Add(SettingsItem);

        var templatedMenuItem = new MenuItem();
        templatedMenuItem.SetValue(Shell.MenuItemTemplateProperty, new DataTemplate(LoadDataTemplate));
        Items.Add(templatedMenuItem);
    }

    /// <summary>
    /// Checks the shell's dictionary first; a key absent there and from the application's resources
    /// makes the indexer throw.
    /// </summary>
    private object FindResource(string key) =>
        Resources.TryGetValue(key, out var value) ? value : Application.Current!.Resources[key];

    private static BindingBase ThemeBinding(Setter setter, object light, object dark)
    {
        var serviceProvider = new XamlServiceProvider();
        // Registering the setter as the target lets the extension produce a binding suited to a
        // setter rather than a plain value.
        serviceProvider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new object[] { setter }, null, null, false));
        var extension = new AppThemeBindingExtension { Light = light, Dark = dark };
        return ((IMarkupExtension<BindingBase>)extension).ProvideValue(serviceProvider);
    }
}
