/*
 * Forwards every OptionsQueue member to the queue given at construction, so a subclass can wrap
 * another queue and replace only selected members. Each forwarding member is internal and virtual.
 * A matching explicit interface implementation routes calls made through OptionsQueue to it, so
 * interface callers also reach subclass overrides. Nothing is cached: each property read and each
 * method call goes to variableMap at that moment, with arguments and results passed through
 * untouched. The second constructor argument is only stored here for subclasses.
 */
namespace Mivoza.Pdf.Pcl
{
	/// <summary>
	/// Base of the OptionsQueue wrappers (MenuItemToken, XmlFileTree): every member goes to the
	/// wrapped variableMap unchanged; dataList maps indexes for the wrappers that need it.
	/// Subclasses override only the members they change.
	/// </summary>
	internal abstract class AssistantContext : OptionsQueue
	{
		/// <summary>
		/// The wrapped queue. It is readonly, so a wrapper forwards to the same queue for its whole
		/// lifetime.
		/// </summary>
		protected readonly OptionsQueue variableMap;
		protected readonly LineEditor dataList;

		/// <summary>
		/// Stores both arguments as given. Every forwarding member dereferences variableMap, so it
		/// has to be non-null before any member is called.
		/// </summary>
		protected internal AssistantContext(OptionsQueue currentUserData, LineEditor nameID)
		{
			variableMap = currentUserData;
			dataList = nameID;
		}


		/// <summary>
		/// Overriding one of these getters changes what both internal callers and OptionsQueue
		/// callers see, because the explicit implementation below calls it.
		/// </summary>
		internal virtual int ResolveAction
		{
			get { return variableMap.ResolveAction; }
		}

		internal virtual int SortOutline
		{
			get { return variableMap.SortOutline; }
		}

		internal virtual int OpenBookmark
		{
			get { return variableMap.OpenBookmark; }
		}

		internal virtual int EnableNode
		{
			get { return variableMap.EnableNode; }
		}

		internal virtual int ExitRegistry
		{
			get { return variableMap.ExitRegistry; }
		}

		internal virtual int EnableComponent
		{
			get { return variableMap.EnableComponent; }
		}

		internal virtual int RegisterConnection
		{
			get { return variableMap.RegisterConnection; }
		}

		internal virtual int ViewFile
		{
			get { return variableMap.ViewFile; }
		}

		internal virtual int DeployGroup
		{
			get { return variableMap.DeployGroup; }
		}

		internal virtual int ExitLine
		{
			get { return variableMap.ExitLine; }
		}

		internal virtual int ResolveDevice
		{
			get { return variableMap.ResolveDevice; }
		}

		internal virtual int BuildDomain
		{
			get { return variableMap.BuildDomain; }
		}

		/// <summary>
		/// A subclass can change an argument or a result by overriding a method and calling base,
		/// which reaches variableMap with whatever values it passes.
		/// </summary>
		internal virtual int DetachPane(int currentUserData)
		{
			return variableMap.DetachPane(currentUserData);
		}

		internal virtual int FindAction(int currentUserData)
		{
			return variableMap.FindAction(currentUserData);
		}

		internal virtual int ReplacePartition(int currentUserData, int nameID)
		{
			return variableMap.ReplacePartition(currentUserData, nameID);
		}

		internal virtual int ReduceToolbar(int currentUserData, int nameID)
		{
			return variableMap.ReduceToolbar(currentUserData, nameID);
		}

		internal virtual int ReplaceIcon(int currentUserData)
		{
			return variableMap.ReplaceIcon(currentUserData);
		}

		internal virtual int ExtractQueue(int currentUserData)
		{
			return variableMap.ExtractQueue(currentUserData);
		}

		internal virtual int CloneOutline(int currentUserData)
		{
			return variableMap.CloneOutline(currentUserData);
		}

		/// <summary>
		/// Void members only forward the call; any effect comes from the wrapped queue.
		/// </summary>
		internal virtual void GenerateMethod(int currentUserData, int nameID)
		{
			variableMap.GenerateMethod(currentUserData, nameID);
		}

		internal virtual void UpdateView()
		{
			variableMap.UpdateView();
		}

		/// <summary>
		/// IconAttribute and StreamFactory values are returned exactly as the wrapped queue gives
		/// them; this layer makes no copy of its own.
		/// </summary>
		internal virtual IconAttribute EnableAssistant(IconAttribute currentUserData)
		{
			return variableMap.EnableAssistant(currentUserData);
		}

		internal virtual int UpdateVector(int currentUserData)
		{
			return variableMap.UpdateVector(currentUserData);
		}

		internal virtual int PublishMethod(int currentUserData)
		{
			return variableMap.PublishMethod(currentUserData);
		}

		internal virtual IconAttribute RegisterFile(IconAttribute currentUserData)
		{
			return variableMap.RegisterFile(currentUserData);
		}

		/// <summary>
		/// This overload takes no arguments and is forwarded separately from
		/// RegisterFile(IconAttribute), so each overload needs its own override.
		/// </summary>
		internal virtual int RegisterFile()
		{
			return variableMap.RegisterFile();
		}

		internal virtual int ShowDockingPane(int currentUserData)
		{
			return variableMap.ShowDockingPane(currentUserData);
		}

		internal virtual StreamFactory ConnectMenuItem(StreamFactory currentUserData, int nameID)
		{
			return variableMap.ConnectMenuItem(currentUserData, nameID);
		}

		internal virtual StreamFactory AllocateReference(StreamFactory currentUserData, int nameID)
		{
			return variableMap.AllocateReference(currentUserData, nameID);
		}
		/// <summary>
		/// Explicit implementations of OptionsQueue: each one calls the virtual member of the same
		/// name, so a call through the interface goes through virtual dispatch to the most derived
		/// override.
		/// </summary>
		int OptionsQueue.ResolveAction => ResolveAction;
		int OptionsQueue.SortOutline => SortOutline;
		int OptionsQueue.OpenBookmark => OpenBookmark;
		int OptionsQueue.EnableNode => EnableNode;
		int OptionsQueue.ExitRegistry => ExitRegistry;
		int OptionsQueue.EnableComponent => EnableComponent;
		int OptionsQueue.RegisterConnection => RegisterConnection;
		int OptionsQueue.ViewFile => ViewFile;
		int OptionsQueue.DeployGroup => DeployGroup;
		int OptionsQueue.ExitLine => ExitLine;
		int OptionsQueue.ResolveDevice => ResolveDevice;
		int OptionsQueue.BuildDomain => BuildDomain;
		int OptionsQueue.DetachPane(int currentUserData) => DetachPane(currentUserData);
		int OptionsQueue.FindAction(int currentUserData) => FindAction(currentUserData);
		int OptionsQueue.ReplacePartition(int currentUserData, int nameID) => ReplacePartition(currentUserData, nameID);
		int OptionsQueue.ReduceToolbar(int currentUserData, int nameID) => ReduceToolbar(currentUserData, nameID);
		int OptionsQueue.ReplaceIcon(int currentUserData) => ReplaceIcon(currentUserData);
		int OptionsQueue.ExtractQueue(int currentUserData) => ExtractQueue(currentUserData);
		int OptionsQueue.CloneOutline(int currentUserData) => CloneOutline(currentUserData);

		void OptionsQueue.GenerateMethod(int currentUserData, int nameID) => GenerateMethod(currentUserData, nameID);

		void OptionsQueue.UpdateView() => UpdateView();

		IconAttribute OptionsQueue.EnableAssistant(IconAttribute currentUserData) => EnableAssistant(currentUserData);
		int OptionsQueue.UpdateVector(int currentUserData) => UpdateVector(currentUserData);
		int OptionsQueue.PublishMethod(int currentUserData) => PublishMethod(currentUserData);

		/// <summary>
		/// Both RegisterFile overloads are mapped one to one, and overload resolution picks between
		/// them by the argument list.
		/// </summary>
		IconAttribute OptionsQueue.RegisterFile(IconAttribute currentUserData) => RegisterFile(currentUserData);
		int OptionsQueue.RegisterFile() => RegisterFile();
		int OptionsQueue.ShowDockingPane(int currentUserData) => ShowDockingPane(currentUserData);

		StreamFactory OptionsQueue.ConnectMenuItem(StreamFactory currentUserData, int nameID) => ConnectMenuItem(currentUserData, nameID);

		StreamFactory OptionsQueue.AllocateReference(StreamFactory currentUserData, int nameID) => AllocateReference(currentUserData, nameID);

	}
}
