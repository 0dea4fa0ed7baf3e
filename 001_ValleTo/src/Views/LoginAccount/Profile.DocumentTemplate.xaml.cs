/*
 * Builds the visual tree for one document item of the Profile page in code. The top part is a
 * fixed 85-by-85 framed tile with an icon and a document type, and the bottom part is a status row
 * with a colored marker and a tappable status label. Most values are bound to the item's own
 * binding context. The two tap commands instead bind to the element named "profile", which
 * FindReference finds by searching the name scopes of parentValues. FindResource resolves fonts
 * and colors from parent resources first, then from application resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ValleTo.Views.LoginAccount {
    
    
    /// <summary>
    /// Profile
    /// </summary>
    public partial class Profile : global::Xamarin.Forms.ContentPage {
        private sealed partial class @__XamlFilter {
            
            internal object LoadDataTemplate() {
                var container = new StackLayout();
                // Each generated item gets its own fresh name scope on its root container.
                NameScope.SetNameScope(container, new NameScope());

                var documentFrame = new Frame {
                    HasShadow = false,
                    BorderColor = (Color)FindResource("Gray"),
                    Padding = new Thickness(5),
                    HorizontalOptions = LayoutOptions.Start
                };
                documentFrame.SetBinding(VisualElement.BackgroundColorProperty, "ColorFrame");
                documentFrame.HeightRequest = 85;
                documentFrame.WidthRequest = 85;
                documentFrame.CornerRadius = 10F;

                var documentContent = new StackLayout {
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                var uploadTap = new TapGestureRecognizer();
                // The command comes from the named page-level element, while the parameter "."
                // passes the current item itself, so one page command can serve every item.
                uploadTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("UploadDocumentCommand", source: FindReference("profile")));
                uploadTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                documentContent.GestureRecognizers.Add(uploadTap);

                var iconLabel = new Label {
                    HorizontalOptions = LayoutOptions.Center
                };
                iconLabel.SetBinding(Label.TextProperty, "Icono");
                iconLabel.SetBinding(Label.TextColorProperty, "ColorIcon");
                iconLabel.FontFamily = (string)FindResource("Fontello");
                iconLabel.FontSize = 18;
                documentContent.Children.Add(iconLabel);

                var typeLabel = new Label {
                    LineHeight = 0.8
                };
                typeLabel.SetBinding(Label.TextProperty, "tipoDocumento");
                typeLabel.SetBinding(Label.TextColorProperty, "ColorText");
                typeLabel.FontSize = 12;
                typeLabel.FontFamily = (string)FindResource("FontPalanquin");
                typeLabel.HorizontalTextAlignment = TextAlignment.Center;
                documentContent.Children.Add(typeLabel);

                // The labels sit inside documentContent, so a tap anywhere on that stack, not just
                // on the icon, raises the upload command.
                documentFrame.Content = documentContent;
                container.Children.Add(documentFrame);

                // The first column is a fixed 15 units wide, matching the 15-by-15 marker, and the
                // second column takes the remaining width.
                var statusGrid = new Grid {
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(15) },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };

                var statusMarker = new BoxView {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HeightRequest = 15,
                    WidthRequest = 15
                };
                statusMarker.SetBinding(VisualElement.BackgroundColorProperty, "ColorEstatus");
                // A radius of 7 on iOS or 100 on Android rounds the 15-unit square. Any other
                // platform gets default(CornerRadius), which is all zeros and leaves square
                // corners.
                if (Device.RuntimePlatform == Device.iOS)
                    statusMarker.CornerRadius = new CornerRadius(7);
                else if (Device.RuntimePlatform == Device.Android)
                    statusMarker.CornerRadius = new CornerRadius(100);
                else
                    statusMarker.CornerRadius = default(CornerRadius);
                // The marker sets no column, so it stays in column 0.
                statusGrid.Children.Add(statusMarker);

                var statusLabel = new Label();
                statusLabel.SetBinding(Label.TextProperty, "TextEstatus");
                statusLabel.TextColor = (Color)FindResource("NavyBlue");
                statusLabel.VerticalTextAlignment = TextAlignment.Center;
                Grid.SetColumn(statusLabel, 1);
                statusLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                statusLabel.SetBinding(Label.TextDecorationsProperty, "UnderlineText");
                statusLabel.SetBinding(VisualElement.IsEnabledProperty, "EnabledText");
                statusLabel.FontFamily = (string)FindResource("FontPalanquin");
                var commentTap = new TapGestureRecognizer();
                // This also binds to the "profile" element, like the upload tap, but it passes the
                // current item to the comment command instead.
                commentTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("OpenComentarioCommand", source: FindReference("profile")));
                commentTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                statusLabel.GestureRecognizers.Add(commentTap);
                statusGrid.Children.Add(statusLabel);

                container.Children.Add(statusGrid);
                return container;
            }

            private object FindResource(string key) {
                // Parents are checked in parentValues order, and the first one whose resources
                // hold the key wins. Elements that are not VisualElements are skipped.
                foreach (var parent in parentValues) {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                // Application resources act only as the fallback. A key found nowhere returns
                // null.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                return null;
            }

            private object FindReference(string name) {
                // The search returns the first non-null match. Parents without a name scope are
                // passed over through the null-conditional call, and null comes back when no scope
                // knows the name.
                foreach (var parent in parentValues) {
                    if (parent is BindableObject bindable) {
                        var scope = NameScope.GetNameScope(bindable);
                        var value = scope?.FindByName(name);
                        if (value != null)
                            return value;
                    }
                }
                return null;
            }
        }
    }
}
