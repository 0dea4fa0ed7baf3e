/*
 * Like MenuItemToken, but both overrides pass their arguments to variableMap unchanged, without
 * the dataList.ResolveReference step.
 */
namespace Mivoza.Pdf.Pcl
{
	internal class XmlFileTree : AssistantContext
	{
		protected internal XmlFileTree(OptionsQueue currentUserData, LineEditor nameID)
			: base(currentUserData, nameID)
		{
		}

		internal static new OptionsQueue ChangePage(OptionsQueue currentUserData, LineEditor nameID)
		{
			// The new instance is returned typed as OptionsQueue, and this method hides the
			// inherited ChangePage.
			return new XmlFileTree(currentUserData, nameID);
		}

		internal override StreamFactory AllocateReference(StreamFactory currentUserData, int nameID)
		{
			return variableMap.AllocateReference(currentUserData, nameID);
		}

 	   internal override StreamFactory ConnectMenuItem(StreamFactory currentUserData, int nameID)
       {
           return variableMap.ConnectMenuItem(currentUserData, nameID);
       }
	}
}
