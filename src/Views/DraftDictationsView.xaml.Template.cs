/*
 * Builds the item template of the draft dictations list in code. Each item is a row holding a card
 * and a selection check box, and the card stacks a content grid under a transparent full-size
 * button. Most parts react to the item's SendState through data triggers made by CreateTrigger and
 * CreateSetter. Draft, ToSend and Sending switch the icons, the activity indicator, the button and
 * the check box. Colours are resources found by GetResource, first in this view and then in the
 * application, and most are set separately for the light and dark themes.
 */
using CommunityToolkit.Maui.Views;
using FontAwesome;
using Microsoft.Maui.Layouts;
using System.ComponentModel;

namespace AlreBex.Views;

public partial class DraftDictationsView : ContentView, INotifyPropertyChanged
{
    private DataTemplate CreateDraftDictationTemplate()
    {
        // The factory runs each time the template creates content, so every control, binding and
        // trigger below is new for each item.
        return new DataTemplate(() =>
        {
            // Priority icon, its glyph follows the send state
            var priorityImage = new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = 24,
                WidthRequest = 24,
                Margin = new Thickness(0, 5, 10, 5),
                Source = CreatePriorityGlyph("\uF1C7")
            };
            Grid.SetColumn(priorityImage, 0);
            // The initial Source covers a SendState that no trigger matches. Each trigger swaps in
            // its own glyph source, and each of those keeps the JobPriority colour binding.
            priorityImage.Triggers.Add(CreateTrigger(typeof(Image), "SendState", "Draft",
                CreateSetter(Image.SourceProperty, CreatePriorityGlyph("\uF1C7"))));
            priorityImage.Triggers.Add(CreateTrigger(typeof(Image), "SendState", "ToSend",
                CreateSetter(Image.SourceProperty, CreatePriorityGlyph("\uF1C6"))));
            priorityImage.Triggers.Add(CreateTrigger(typeof(Image), "SendState", "Sending",
                CreateSetter(Image.SourceProperty, CreatePriorityGlyph("\uF574"))));

            // Dictation details
            var identLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation, FontSize = 18 };
            // Every binding in the template resolves against the item the template is applied to.
            identLabel.SetBinding(Label.TextProperty, "IdentValue");

            var jobTitleLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation, FontSize = 16 };
            jobTitleLabel.SetBinding(Label.TextProperty, "JobTitle");

            // The author is capped at 120 units so the arrow and the recipient keep room in the
            // row.
            var authorLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation, FontSize = 13, MaximumWidthRequest = 120 };
            Grid.SetColumn(authorLabel, 0);
            authorLabel.SetBinding(Label.TextProperty, "AuthorUserLogon");

            var arrowLabel = new Label { Text = " ➤ ", LineBreakMode = LineBreakMode.NoWrap, FontSize = 13, Margin = new Thickness(2, 0) };
            Grid.SetColumn(arrowLabel, 1);

            var recipientLabel = new Label { HorizontalOptions = LayoutOptions.Start, LineBreakMode = LineBreakMode.TailTruncation, FontSize = 13 };
            Grid.SetColumn(recipientLabel, 2);
            recipientLabel.SetBinding(Label.TextProperty, "RecipientUserLogon");

            // Auto, Auto, Star: the author and the arrow take their natural width, and the
            // recipient fills the rest and is cut off at its end.
            var usersGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star)
                },
                Margin = new Thickness(0, 5, 0, 0),
                Children = { authorLabel, arrowLabel, recipientLabel }
            };

            var siteLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation, FontSize = 13, MaximumWidthRequest = 250 };
            siteLabel.SetBinding(Label.TextProperty, "SiteName");
            SetThemeResource(siteLabel, Label.TextColorProperty, "LightTextSecondaryColor", "DarkTextSecondaryColor");

            var siteLayout = new HorizontalStackLayout { Children = { siteLabel } };

            var createdLabel = new Label { VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.NoWrap };
            Grid.SetColumn(createdLabel, 0);
            // The UTC creation time goes through DateTimeToLocalizedDateConverter. If that
            // resource is missing, the cast gives null and the raw value is shown.
            createdLabel.SetBinding(Label.TextProperty, new Binding("CreatedUTC", converter: (IValueConverter?)GetResource("DateTimeToLocalizedDateConverter")));

            // The two durations stack vertically, pushed to the end of the date row. Wrap allows
            // them to move into another column when height runs short.
            var durationsLayout = new FlexLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Wrap = FlexWrap.Wrap,
                Direction = FlexDirection.Column,
                JustifyContent = FlexJustify.End,
                Children =
                {
                    CreateDurationLayout("DIC: ", "DictationDuration"),
                    CreateDurationLayout("INS: ", "InstructionDuration")
                }
            };
            Grid.SetColumn(durationsLayout, 1);

            var dateGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star)
                },
                Margin = new Thickness(0, 5, 0, 0),
                Children = { createdLabel, durationsLayout }
            };

            // The details fill the Star column between the priority icon and the state icon.
            var infoLayout = new VerticalStackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Children = { identLabel, jobTitleLabel, usersGrid, siteLayout, dateGrid }
            };
            Grid.SetColumn(infoLayout, 1);

            // Send state icon
            var stateImage = new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = 24,
                WidthRequest = 24,
                Margin = new Thickness(5, 5, 0, 5),
                Source = CreateStateGlyph("\uF31C")
            };
            Grid.SetColumn(stateImage, 2);
            // The state icon is hidden while the item is sending, when the activity indicator
            // takes the same cell, and while selection mode is on.
            stateImage.Triggers.Add(CreateTrigger(typeof(Image), "IsSelectionMode", "False",
                CreateSetter(VisualElement.IsVisibleProperty, true)));
            stateImage.Triggers.Add(CreateTrigger(typeof(Image), "SendState", "Draft",
                CreateSetter(VisualElement.IsVisibleProperty, true),
                CreateSetter(Image.SourceProperty, CreateStateGlyph("\uF31C"))));
            stateImage.Triggers.Add(CreateTrigger(typeof(Image), "SendState", "ToSend",
                CreateSetter(VisualElement.IsVisibleProperty, true),
                CreateSetter(Image.SourceProperty, CreateStateGlyph("\uF254"))));
            stateImage.Triggers.Add(CreateTrigger(typeof(Image), "SendState", "Sending",
                CreateSetter(VisualElement.IsVisibleProperty, false)));
            stateImage.Triggers.Add(CreateTrigger(typeof(Image), "IsSelectionMode", "True",
                CreateSetter(VisualElement.IsVisibleProperty, false)));

            // Shown while the dictation is being sent
            var sendingIndicator = new ActivityIndicator
            {
                HeightRequest = 26,
                WidthRequest = 26,
                Margin = new Thickness(2, 3, 0, 3),
                HorizontalOptions = LayoutOptions.Start,
                IsRunning = false,
                IsVisible = false
            };
            // Shares column 2 with stateImage. The SendState triggers show and run the indicator
            // only for Sending, which is also the state that hides the state icon.
            Grid.SetColumn(sendingIndicator, 2);
            SetThemeResource(sendingIndicator, ActivityIndicator.ColorProperty, "LightTextPrimaryColor", "DarkTextPrimaryColor");
            sendingIndicator.Triggers.Add(CreateTrigger(typeof(ActivityIndicator), "SendState", "Draft",
                CreateSetter(VisualElement.IsVisibleProperty, false),
                CreateSetter(ActivityIndicator.IsRunningProperty, false)));
            sendingIndicator.Triggers.Add(CreateTrigger(typeof(ActivityIndicator), "SendState", "ToSend",
                CreateSetter(VisualElement.IsVisibleProperty, false),
                CreateSetter(ActivityIndicator.IsRunningProperty, false)));
            sendingIndicator.Triggers.Add(CreateTrigger(typeof(ActivityIndicator), "SendState", "Sending",
                CreateSetter(VisualElement.IsVisibleProperty, true),
                CreateSetter(ActivityIndicator.IsRunningProperty, true)));

            // ZIndex 50 keeps the content under the button at 51, which covers the same cell and
            // takes the taps.
            var contentGrid = new Grid
            {
                ZIndex = 50,
                Padding = new Thickness(10, 12),
                HorizontalOptions = LayoutOptions.Fill,
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                Children = { priorityImage, infoLayout, stateImage, sendingIndicator }
            };

            // Transparent button covering the card
            var dictationButton = new Button { ZIndex = 51 };
            // A transparent but clickable background lets the whole card respond to presses while
            // the content underneath stays visible.
            dictationButton.SetValue(VisualElement.BackgroundProperty, GetResource("TransparentClickableColor"));
            dictationButton.CornerRadius = 4;
            // The handlers can read the tapped item from CommandParameter, which is bound to the
            // item itself just below.
            dictationButton.Clicked += OnDraftDictationClicked;
            dictationButton.Pressed += OnDraftDictationPressed;
            dictationButton.Released += OnDraftDictationReleased;
            dictationButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            dictationButton.Triggers.Add(CreateTrigger(typeof(Button), "SendState", "Draft",
                CreateSetter(VisualElement.IsEnabledProperty, true),
                CreateSetter(VisualElement.BackgroundProperty, GetResource("TransparentClickableColor"))));
            dictationButton.Triggers.Add(CreateTrigger(typeof(Button), "SendState", "ToSend",
                CreateSetter(VisualElement.IsEnabledProperty, true),
                CreateSetter(VisualElement.BackgroundProperty, GetResource("TransparentClickableColor"))));
            // While the item is sending, the card cannot be tapped and takes the
            // TransparentLightGray background.
            dictationButton.Triggers.Add(CreateTrigger(typeof(Button), "SendState", "Sending",
                CreateSetter(VisualElement.IsEnabledProperty, false),
                CreateSetter(VisualElement.BackgroundProperty, GetResource("TransparentLightGray"))));

            // The grid has no rows or columns, so both children share one cell and the button lies
            // over the whole content.
            var cardGrid = new Grid { Children = { contentGrid, dictationButton } };

            var card = new Frame
            {
                Margin = new Thickness(5),
                Padding = new Thickness(0),
                IsClippedToBounds = true,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                CornerRadius = 4,
                Content = cardGrid
            };
            Grid.SetColumn(card, 0);
            SetThemeResource(card, VisualElement.BackgroundColorProperty, "LightBackgroundTertiaryColor", "DarkBackgroundTertiaryColor");
            SetThemeResource(card, Microsoft.Maui.Controls.Frame.BorderColorProperty, "LightBackgroundTertiaryColor", "DarkBackgroundTertiaryColor");
            // Shadow is set only on Android and iOS; other platforms keep the Frame default.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                card.HasShadow = true;
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                card.HasShadow = false;
            }

            // Selection check box
            var selectionCheckBox = new CheckBox
            {
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = 24,
                WidthRequest = 24,
                Margin = new Thickness(0, 5, 0, 5)
            };
            // Sits in the Auto column to the right of the card and is shown only in selection
            // mode, through the IsVisible binding below.
            Grid.SetColumn(selectionCheckBox, 1);
            // IsChecked binds both ways by default, so ticking the box updates IsSelected on the
            // item.
            selectionCheckBox.SetBinding(CheckBox.IsCheckedProperty, "IsSelected");
            selectionCheckBox.SetBinding(VisualElement.IsVisibleProperty, "IsSelectionMode");
            // Only drafts can be selected; items queued or being sent show a disabled box.
            selectionCheckBox.Triggers.Add(CreateTrigger(typeof(CheckBox), "SendState", "Draft",
                CreateSetter(VisualElement.IsEnabledProperty, true)));
            selectionCheckBox.Triggers.Add(CreateTrigger(typeof(CheckBox), "SendState", "ToSend",
                CreateSetter(VisualElement.IsEnabledProperty, false)));
            selectionCheckBox.Triggers.Add(CreateTrigger(typeof(CheckBox), "SendState", "Sending",
                CreateSetter(VisualElement.IsEnabledProperty, false)));

            var rowGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                Children = { card, selectionCheckBox }
            };

            // The ContentView is the single root that the template returns for each item.
            return new ContentView { Content = rowGrid };
        });
    }

    private sealed partial class DraftDictationTemplate
    {
        /// <summary>
        /// Lets the nested template class build through root's template and return fresh content
        /// for one item.
        /// </summary>
        internal object LoadDataTemplate() => root.CreateDraftDictationTemplate().CreateContent();
    }

    /// <summary>
    /// Each call makes a new source, so the initial Source and each trigger's setter hold separate
    /// objects. The colour follows JobPriority through PriorityToColorConverter.
    /// </summary>
    private FontImageSource CreatePriorityGlyph(string glyph)
    {
        var source = new FontImageSource { Glyph = glyph, FontFamily = "FAS", Size = 52 };
        source.SetBinding(FontImageSource.ColorProperty, new Binding("JobPriority", converter: (IValueConverter?)GetResource("PriorityToColorConverter")));
        return source;
    }

    private FontImageSource CreateStateGlyph(string glyph)
    {
        var source = new FontImageSource { Glyph = glyph, FontFamily = "FAS", Size = 52 };
        // State icons take the primary text colour of the current theme instead of a priority
        // colour.
        SetThemeResource(source, FontImageSource.ColorProperty, "LightTextPrimaryColor", "DarkTextPrimaryColor");
        return source;
    }

    /// <summary>
    /// Builds a caption and value pair, and the value binds to the given path through
    /// TimeSpanConverter. For example, caption "DIC: " with path DictationDuration shows the
    /// dictation's length.
    /// </summary>
    private HorizontalStackLayout CreateDurationLayout(string caption, string path)
    {
        var captionLabel = new Label
        {
            Text = caption,
            LineBreakMode = LineBreakMode.NoWrap,
            VerticalTextAlignment = TextAlignment.End,
            FontSize = 10
        };
        SetThemeResource(captionLabel, Label.TextColorProperty, "LightTextSecondaryColor", "DarkTextSecondaryColor");

        var durationLabel = new Label
        {
            VerticalTextAlignment = TextAlignment.End,
            LineBreakMode = LineBreakMode.NoWrap,
            FontSize = 12
        };
        durationLabel.SetBinding(Label.TextProperty, new Binding(path, converter: (IValueConverter?)GetResource("TimeSpanConverter")));
        SetThemeResource(durationLabel, Label.TextColorProperty, "LightTextSecondaryColor", "DarkTextSecondaryColor");

        return new HorizontalStackLayout
        {
            Padding = new Thickness(2, 0, 2, 0),
            VerticalOptions = LayoutOptions.Center,
            Children = { captionLabel, durationLabel }
        };
    }

    /// <summary>
    /// The trigger applies all its setters while the bound path equals the given string, and the
    /// setters are undone once it no longer matches.
    /// </summary>
    private static DataTrigger CreateTrigger(Type targetType, string path, string value, params Setter[] setters)
    {
        var trigger = new DataTrigger(targetType) { Binding = new Binding(path), Value = value };
        foreach (var setter in setters)
        {
            trigger.Setters.Add(setter);
        }

        return trigger;
    }

    private static Setter CreateSetter(BindableProperty property, object? value)
    {
        return new Setter { Property = property, Value = value };
    }

    private void SetThemeResource(BindableObject target, BindableProperty property, string lightKey, string darkKey)
    {
        // The value changes on its own when the app switches theme. A key that is missing gives
        // null for that theme.
        target.SetAppTheme(property, GetResource(lightKey), GetResource(darkKey));
    }

    private object? GetResource(string key)
    {
        // This view's own resources take priority over the application's. When neither has the
        // key, the result is null and callers pass it on as is.
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
    }
}
