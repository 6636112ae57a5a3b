/*
 * Builds the upload page in code, placing every control in a RelativeLayout by fractions of the
 * parent's width and height. A top row holds cancel, title and upload labels, then come two
 * side-by-side multi-select lists with new-entry rows and an author entry. The busy overlay is
 * added last, so it is drawn on top and blocks taps while visible. Text comes from translation
 * keys and the font from a per-platform name.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValbeVel.QuizExchange.Models;
using ValbeVel.Translation;
using Acr.UserDialogs;


namespace ValbeVel.Screens
{
    public partial class UploadScreen2 : ContentPage
    {
        NiceListViewMultiSelectNoDelete topicList;
        NiceListViewMultiSelectNoDelete audienceList;

        Grid navGrid;
        Label BackButton;
        Label GameTitle;
        Label UploadButton;
        Label TopicLabel;
        NiceListViewMultiSelectNoDelete TopicList;
        Entry newTopicBox;
        Label AddTopicButton;
        Label AudienceLabel;
        NiceListViewMultiSelectNoDelete AudienceList;
        Entry newAudienceBox;
        Label AddAudienceButton;
        Label AuthorLabel;
        Entry authorBox;
        BusyIndicator busyIndicator;

        /// <summary>
        /// Creates every control, so it must run before any of these fields is read.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = Color.Black;

            var layout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };

            var background = new Image
            {
                Source = ImageSource.FromFile("startPageBackground.jpg"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.Fill
            };
            layout.Children.Add(background, ParentWidth(0), ParentHeight(0), ParentWidth(1), ParentHeight(1));

            navGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(15, 0, 15, 0)
            };
            navGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            navGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            navGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            navGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            BackButton = new Label
            {
                Text = Translate("Common_Cancel"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontFamily = KateFont()
            };
            navGrid.Children.Add(BackButton, 0, 0);

            GameTitle = new Label
            {
                Text = "",
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontFamily = KateFont()
            };
            navGrid.Children.Add(GameTitle, 1, 0);

            UploadButton = new Label
            {
                Text = Translate("Exchange_UploadButton"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontFamily = KateFont()
            };
            navGrid.Children.Add(UploadButton, 2, 0);

            layout.Children.Add(navGrid, ParentWidth(0), ParentHeight(0), ParentWidth(1), ParentHeight(0.1));

            TopicLabel = new Label
            {
                Text = Translate("Exchange_ApplicableTopics"),
                TextColor = Color.White,
                Margin = new Thickness(5, 0, 0, 0),
                FontFamily = KateFont()
            };
            layout.Children.Add(TopicLabel, ParentWidth(0), ParentHeight(0.1), ParentWidth(1), ParentHeight(0.058));

            TopicList = new NiceListViewMultiSelectNoDelete
            {
                BackgroundColor = Color.Transparent
            };
            layout.Children.Add(TopicList, ParentWidth(0), ParentHeight(0.15), ParentWidth(0.45), ParentHeight(0.55));

            var topicGrid = new Grid();
            topicGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(9, GridUnitType.Star) });
            topicGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            topicGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            newTopicBox = new Entry
            {
                VerticalOptions = LayoutOptions.Start,
                Placeholder = Translate("Exchange_NewTopicPlaceholder"),
                PlaceholderColor = Color.FromHex("#222222"),
                BackgroundColor = Color.FromHex("#88FFFFFF"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry))
            };
            topicGrid.Children.Add(newTopicBox, 0, 0);

            AddTopicButton = new Label
            {
                Text = "+",
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
            topicGrid.Children.Add(AddTopicButton, 1, 0);

            layout.Children.Add(topicGrid, ParentWidth(0.04), ParentHeight(0.72), ParentWidth(0.45), Constraint.Constant(37));

            AudienceLabel = new Label
            {
                Text = Translate("Exchange_ApplicableAudiences"),
                TextColor = Color.White,
                Margin = new Thickness(5, 0, 0, 0),
                FontFamily = KateFont()
            };
            layout.Children.Add(AudienceLabel, ParentWidth(0.5), ParentHeight(0.1), ParentWidth(1), ParentHeight(0.058));

            AudienceList = new NiceListViewMultiSelectNoDelete
            {
                BackgroundColor = Color.Transparent
            };
            layout.Children.Add(AudienceList, ParentWidth(0.5), ParentHeight(0.15), ParentWidth(0.45), ParentHeight(0.55));

            var audienceGrid = new Grid();
            audienceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(9, GridUnitType.Star) });
            audienceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            audienceGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            newAudienceBox = new Entry
            {
                VerticalOptions = LayoutOptions.Start,
                Placeholder = Translate("Exchange_NewAudiencePlaceholder"),
                PlaceholderColor = Color.FromHex("#222222"),
                BackgroundColor = Color.FromHex("#88FFFFFF"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry))
            };
            audienceGrid.Children.Add(newAudienceBox, 0, 0);

            AddAudienceButton = new Label
            {
                Text = "+",
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
            audienceGrid.Children.Add(AddAudienceButton, 1, 0);

            layout.Children.Add(audienceGrid, ParentWidth(0.5), ParentHeight(0.72), ParentWidth(0.45), Constraint.Constant(37));

            AuthorLabel = new Label
            {
                Text = Translate("Exchange_AuthorTitle"),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(7, 2, 15, 0),
                FontFamily = KateFont()
            };
            layout.Children.Add(AuthorLabel, ParentWidth(0), ParentHeight(0.83), ParentWidth(0.25), ParentHeight(0.05));

            authorBox = new Entry
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.FromHex("#99FFFFFF"),
                Margin = new Thickness(0),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                FontFamily = KateFont()
            };
            authorBox.TextChanged += authorBox_TextChanged;
            layout.Children.Add(authorBox, ParentWidth(0.25), ParentHeight(0.83), ParentWidth(0.75), ParentHeight(0.1));

            busyIndicator = new BusyIndicator
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                InputTransparent = false,
                IsVisible = false
            };
            layout.Children.Add(busyIndicator, ParentWidth(0), ParentHeight(0), ParentWidth(1), ParentHeight(1));

            Content = new ScrollView
            {
                Content = layout
            };
        }

        static Constraint ParentWidth(double factor)
        {
            // The lambda is re-evaluated at layout, so factor 0.45 on a 400-wide parent gives 180.
            return Constraint.RelativeToParent(parent => parent.Width * factor);
        }

        static Constraint ParentHeight(double factor)
        {
            return Constraint.RelativeToParent(parent => parent.Height * factor);
        }

        static string Translate(string key)
        {
            // Passes null as the service provider and casts the extension's result to string.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        static string KateFont()
        {
            // The implicit conversion picks the font name for the running platform.
            return new OnPlatform<string>
            {
                iOS = "MrsKate",
                Android = "MrsKate.ttf#MrsKate",
                WinPhone = "Assets/Fonts/MrsKate.ttf#MrsKate"
            };
        }
    }
}
