namespace Mivoza.Pdf.Pcl
{
	/// <summary>
	/// Opaque value handed through OptionsQueue.AllocateReference / ConnectMenuItem and
	/// XmlFileDesigner.ShowAddin / AddStore; no caller reads a member of it.
	/// </summary>
	internal class StreamFactory
	{
	}

	/// <summary>
	/// Opaque value returned by OptionsDictionary.ReduceDisk; no caller reads a member of it.
	/// </summary>
	internal class EditorContext
	{
	}

	/// <summary>
	/// Opaque value handed through OptionsDictionary / OptionsQueue (CloneImage, ListCondition,
	/// EnableAssistant, RegisterFile); no caller reads a member of it.
	/// </summary>
	internal class IconAttribute
	{
	}

	/// <summary>
	/// Type of the TreeNodeStack.messageLength field; nothing reads or writes the field.
	/// </summary>
	internal class AssemblyTree
	{
	}
}
