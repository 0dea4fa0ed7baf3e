namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Discribes item of list field.
	/// </summary>
	public class PdfListItem
	{
		string itemName;

		string itemValue;

		/// <summary>
		/// Initializes new instance of <see cref="PdfListItem"/> class.
		/// </summary>
		/// <param name="name">Name or display value of item.</param>
		/// <param name="value">Actual value.</param>
		public PdfListItem(string name, string value)
		{
			if (value == null)
			{
				// Only null is rejected here, while the Value setter also rejects an empty string.
				throw new System.ArgumentNullException("Value cannot be null.");
			}

			// A null name is stored as an empty string, so Name never returns null.
			itemName = name == null ? "" : name;
			itemValue = value;
		}

		internal static PdfListItem DisconnectServer(string name, string value)
		{
			return new PdfListItem(name, value);
		}

		/// <summary>
		/// Gets or sets a name or display value of the item.
		/// </summary>
		public string Name
		{
			get
			{
				return itemName;
			}

			set
			{
				itemName = value == null ? "" : value;
			}
		}

		/// <summary>
		/// Gets or sets a value of the item.
		/// </summary>
		public string Value
		{
			get
			{
				return itemValue;
			}

			set
			{
				if (string.IsNullOrEmpty(value))
				{
					throw new System.ArgumentNullException("Value", "Value cannot be null or empty.");
				}
				itemValue = value;
			}
		}
	}
}
