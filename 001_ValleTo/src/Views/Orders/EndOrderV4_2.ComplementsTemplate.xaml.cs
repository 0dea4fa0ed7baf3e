/*
 * Builds the row view for one complement entry: a horizontal stack with a bold title label and a
 * smaller complements label, bound to the item's Title and Complements properties. Colors and
 * fonts are looked up by FindResource, which searches the parent elements' resources before the
 * application's.
 */
using Xamarin.Forms;

namespace ValleTo.Views.Orders
{
	public partial class EndOrderV4_2
	{
		private sealed partial class ComplementsTemplate
		{
			internal sealed class TemplateLoader
			{
				/// <summary>
				/// Searched in order, so the first element holding a key overrides later ones and
				/// the application; when null, only application resources are used.
				/// </summary>
				internal object[] parentValues;
				internal EndOrderV4_2 root;

				internal object LoadDataTemplate()
				{
					var container = new StackLayout();
					container.Margin = new Thickness(0, 0, 0, 0);
					container.Orientation = StackOrientation.Horizontal;

					var titleLabel = new Label();
					titleLabel.FontSize = 13;
					titleLabel.SetBinding(Label.TextProperty, "Title");
					// The key must resolve, because a null result cannot be cast to Color.
					titleLabel.TextColor = (Color)FindResource("Gray");
					titleLabel.FontFamily = (string)FindResource("FontPalanquinBold");
					container.Children.Add(titleLabel);

					var complementsLabel = new Label();
					complementsLabel.FontSize = 12;
					complementsLabel.LineHeight = 0.8;
					complementsLabel.SetBinding(Label.TextProperty, "Complements");
					complementsLabel.TextColor = (Color)FindResource("Gray");
					complementsLabel.FontFamily = (string)FindResource("FontPalanquin");
					container.Children.Add(complementsLabel);

					return container;
				}

				private object FindResource(string key)
				{
					if (parentValues != null)
					{
						foreach (var parent in parentValues)
						{
							// Entries that are not visual elements, or that lack the key, are
							// skipped.
							if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
								return value;
						}
					}

					var application = Application.Current;
					if (application != null && application.Resources != null && application.Resources.TryGetValue(key, out var applicationValue))
						return applicationValue;

					// Reached when no dictionary has the key; the string casts above then give a
					// null font family.
					return null;
				}
			}
		}
	}
}
