/*
 * Passes its constructor arguments to the AssistantContext base, and every override forwards to
 * variableMap after first passing one int argument through dataList.ResolveReference. The static
 * ChangePage is how instances are made, and it returns them typed as OptionsQueue. In two-argument
 * methods only nameID is resolved, so the parameter order decides which value gets translated.
 */
namespace Mivoza.Pdf.Pcl
{
	internal class MenuItemToken : AssistantContext
	{
		protected internal MenuItemToken(OptionsQueue currentUserData, LineEditor nameID)
			: base(currentUserData, nameID)
		{
		}

		/// <summary>
		/// The new modifier hides the inherited ChangePage instead of overriding it, so the factory
		/// that runs depends on the type named at the call site.
		/// </summary>
		internal static new OptionsQueue ChangePage(OptionsQueue currentUserData, LineEditor nameID)
		{
			return new MenuItemToken(currentUserData, nameID);
		}

		internal override StreamFactory AllocateReference(StreamFactory currentUserData, int nameID)
		{
			// The StreamFactory argument goes through unchanged; only the int is resolved.
			return variableMap.AllocateReference(currentUserData, dataList.ResolveReference(nameID));
		}

 	   internal override StreamFactory ConnectMenuItem(StreamFactory currentUserData, int nameID)
       {
           return variableMap.ConnectMenuItem(currentUserData, dataList.ResolveReference(nameID));
       }

		internal override int ShowDockingPane(int currentUserData)
		{
			// Methods that take one int resolve it and return variableMap's result as is.
			return variableMap.ShowDockingPane(dataList.ResolveReference(currentUserData));
		}

     	internal override int CloneOutline(int currentUserData)
        {
            return variableMap.CloneOutline(dataList.ResolveReference(currentUserData));
        }

		internal override int ExtractQueue(int currentUserData)
		{
			return variableMap.ExtractQueue(dataList.ResolveReference(currentUserData));
		}

		internal override int ReplaceIcon(int currentUserData)
		{
			return variableMap.ReplaceIcon(dataList.ResolveReference(currentUserData));
		}

		internal override int DetachPane(int currentUserData)
		{
			return variableMap.DetachPane(dataList.ResolveReference(currentUserData));
		}

		internal override int FindAction(int currentUserData)
		{
          return variableMap.FindAction(dataList.ResolveReference(currentUserData));
		}

     	internal override int UpdateVector(int currentUserData)
        {
            return variableMap.UpdateVector(dataList.ResolveReference(currentUserData));
        }

		internal override int PublishMethod(int currentUserData)
		{
			return variableMap.PublishMethod(dataList.ResolveReference(currentUserData));
		}

		internal override int ReduceToolbar(int currentUserData, int nameID)
		{
          // The first int is passed raw and only nameID is resolved, so swapping the arguments
          // would translate the wrong value.
          return variableMap.ReduceToolbar(currentUserData, dataList.ResolveReference(nameID));
		}

 	   internal override int ReplacePartition(int currentUserData, int nameID)
        {
           return variableMap.ReplacePartition(currentUserData, dataList.ResolveReference(nameID));
        }
	}
}
