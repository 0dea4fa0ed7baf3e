/*
 * Implements the PDF array object: an ordered list of PdfCosObject elements with bounds-checked
 * access, typed readers that fall back to defaults, deep copy, structural comparison and two text
 * forms. Every constructor ends in the List-taking one, which sets the element type and marks the
 * array as changed. The mutators set the childLock flag, OrderDisk reports it together with the
 * flags of nested arrays and dictionaries, and ConnectAspect pushes one flag value down the whole
 * tree. ChangeToolbox writes the array to the serializer's stream and emits dictionary containers
 * as references rather than inline.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Core.Cos
{
    public class PdfCosArray : PdfCosObject
    {
        /// <summary>
        /// Changed marker, read and written through OrderDisk; set by the constructors and by the
        /// mutators below.
        /// </summary>
        private bool childLock;
        /// <summary>
        /// The last nameID applied by ConnectAspect, used to stop repeated visits during one
        /// propagation.
        /// </summary>
        private int cancelInstance;
        /// <summary>
        /// Backing list of elements; when a list was passed to the constructor it is that same
        /// list, shared with the caller.
        /// </summary>
        private List<PdfCosObject> rootWrapper;

        public PdfCosArray()
            : this(new List<PdfCosObject>())
        {

        }

        /// <summary>
        /// Appends the given objects in order after the chained constructors have created an empty
        /// list; a null array throws, but null elements are taken as they are.
        /// </summary>
        internal PdfCosArray(params PdfCosObject[] currentUserData)
            : this()
        {
            if (currentUserData == null)
            {
                throw new ArgumentNullException("Items cannot be null");
            }

            rootWrapper.AddRange(currentUserData);
        }

        /// <summary>
        /// Stores the given list itself, without copying, so later changes to that list show
        /// through this array and the other way round.
        /// </summary>
        internal PdfCosArray(List<PdfCosObject> currentUserData)
        {
            if (currentUserData == null)
            {
                throw new ArgumentNullException("Items cannot be null");
            }

            this.rootWrapper = currentUserData;
            // A new array counts as changed from the start, so OrderDisk is true until the setter
            // or ConnectAspect clears it.
            this.childLock = true;
            this.type = PdfCosObjectType.Array;
        }

        /// <summary>
        /// Wraps each double in a new PdfCosNumber, e.g. (1.5, 2) becomes two number elements.
        /// </summary>
        internal PdfCosArray(params double[] currentUserData)
            : this()
        {
            if (currentUserData == null)
            {
                throw new ArgumentNullException("Items cannot be null");
            }

            for (int a = 0; a < currentUserData.Length; a++)
            {
                rootWrapper.Add(new PdfCosNumber(currentUserData[a]));
            }
        }

        /// <summary>
        /// Same as the double overload for ints; it is not params, so it needs an explicit int
        /// array.
        /// </summary>
        internal PdfCosArray(int[] currentUserData)
            : this()
        {
            if (currentUserData == null)
            {
                throw new ArgumentNullException("Items cannot be null");
            }

            for (int a = 0; a < currentUserData.Length; a++)
            {
                rootWrapper.Add(new PdfCosNumber(currentUserData[a]));
            }
        }

        /// <summary>
        /// True if this array's own flag is set or, searching depth first, any nested dictionary or
        /// array reports true; elements of other types are not consulted. The setter changes only
        /// this array's flag, not the flags of its children.
        /// </summary>
        internal bool OrderDisk
        {
            get
            {
                if (childLock)
                {
                    return childLock;
                }

                for (int a = 0; a < rootWrapper.Count; a++)
                {
                    PdfCosDictionary b = rootWrapper[a] as PdfCosDictionary;
                    if (b != null && b.Type == PdfCosObjectType.Dictionary)
                    {
                        if (b.OrderDisk)
                            return b.OrderDisk;
                    }
                    else
                    {
                        PdfCosArray c = rootWrapper[a] as PdfCosArray;

                        if (c != null && c.OrderDisk)
                            return c.OrderDisk;
                    }
                }

                return false;
            }
            set
            {
                this.childLock = value;
            }
        }

        internal void ConnectAspect(bool currentUserData, int nameID)
        {
            // The stamp makes an array reached again under the same nameID return at once, which
            // ends cycles through arrays; a fresh array holds 0, so nameID 0 stops here until
            // another id has been applied.
            if (cancelInstance == nameID) return;

            this.childLock = currentUserData;
            this.cancelInstance = nameID;

            // Recurses into dictionary and array elements only; other element types carry no flag.
            for (int a = 0; a < rootWrapper.Count; a++)
            {
                PdfCosDictionary b = rootWrapper[a] as PdfCosDictionary;

                if (b != null)
                {
                    b.ConnectAspect(currentUserData, nameID);
                }
                else
                {
                    PdfCosArray c = rootWrapper[a] as PdfCosArray;

                    if (c != null)
                        c.ConnectAspect(currentUserData, nameID);
                }
            }
        }

        public int Length
        {
            get
            {
                return rootWrapper.Count;
            }
        }

        public PdfCosObject this[int index]
        {
            get
            {
                if (index < 0 || index >= rootWrapper.Count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                return rootWrapper[index];
            }
            set
            {
                if (index < 0 || index >= rootWrapper.Count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                rootWrapper[index] = value;
                // Assigning marks the array changed; value is not null-checked, so a slot can end
                // up holding null.
                childLock = true;
            }
        }

        public void Add(PdfCosObject item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "item cannot be null.");
            }

            rootWrapper.Add(item);
            childLock = true;
        }

        public void AddRange(PdfCosArray array)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array", "array cannot be null.");
            }

            // Goes through Add, so each element is null-checked and appended in order; the element
            // objects are shared with the source, not copied.
            for (int a = 0; a < array.Length; a++)
            {
                this.Add(array[a]);
            }

            childLock = true;
        }

        public void Insert(int index, PdfCosObject item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "item cannot be null.");
            }

            // No bounds check here; List.Insert throws ArgumentOutOfRangeException for an index
            // below 0 or above Length, and index == Length appends.
            rootWrapper.Insert(index, item);
            childLock = true;
        }

        public void Clear()
        {
            rootWrapper.Clear();
        }

        public void RemoveAt(int index)
        {
            if (index < 0 || index >= rootWrapper.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            rootWrapper.RemoveAt(index);
            childLock = true;
        }

        public void Remove(PdfCosObject obj)
        {
            // Removes the first element equal to obj under its Equals, so for PdfCosName any name
            // with the same text matches.
            rootWrapper.Remove(obj);
            childLock = true;
        }

        public int IndexOf(PdfCosObject obj)
        {
            // Returns -1 when absent; uses the same Equals rule as Remove.
            return rootWrapper.IndexOf(obj);
        }

        /// <summary>
        /// Bounds-checked element read used by the typed getters below and by IsLogicalMatch.
        /// </summary>
        internal PdfCosObject SplitConnection(int currentUserData)
        {
            if (currentUserData < 0 || currentUserData >= rootWrapper.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return rootWrapper[currentUserData];
        }

        public double GetElementAsNumber(int index)
        {
            // Out-of-range indexes throw; an element that is not a PdfCosNumber yields 0 rather
            // than an error.
            PdfCosNumber a = SplitConnection(index) as PdfCosNumber;
            if (a == null)
            {
                return 0;
            }

            return a.Value;
        }

        internal int UpdateComponent(int currentUserData)
        {
            PdfCosNumber a = SplitConnection(currentUserData) as PdfCosNumber;
            if (a == null)
            {
                return 0;
            }

            // The cast truncates toward zero, e.g. 2.9 gives 2 and -2.9 gives -2.
            return (int)a.Value;
        }

        public string GetElementAsString(int index)
        {
            // Any element type is accepted; null is returned only when the slot itself holds null.
            PdfCosObject a = SplitConnection(index);
            if (a == null)
            {
                return null;
            }

            return a.ToString();
        }

        public bool GetElementAsBool(int index)
        {
            // Non-boolean elements read as false.
            PdfCosBoolean a = SplitConnection(index) as PdfCosBoolean;
            if (a == null)
            {
                return false;
            }

            return a.Value;
        }

        /// <summary>
        /// Sets the element at a position and grows the array as needed. Example: with Length 2 and
        /// position 4, the loop adds null fillers at 2, 3 and 4, making Length 5, and the indexer
        /// then replaces the one at 4. A negative position takes the first branch, where the
        /// indexer throws.
        /// </summary>
        internal void NavigateOptions(int currentUserData, PdfCosObject nameID, bool keywordsCount)
        {
            if (nameID == null)
            {
                throw new ArgumentNullException("item", "item cannot be null.");
            }

            if (currentUserData < rootWrapper.Count)
            {
                this[currentUserData] = nameID;
            }
            else if (currentUserData == rootWrapper.Count)
            {
                Add(nameID);
            }
            else
            {
                for (int i = rootWrapper.Count; i <= currentUserData; i++)
                {
                    // Every filler is the one shared PdfCosNull instance.
                    Add(PdfCosNull.EnableComponent);
                }

                this[currentUserData] = nameID;
            }
        }


        internal int[] DisableClient()
        {
            // Expects every element to be a PdfCosNumber; values are truncated toward zero as in
            // UpdateComponent.
            int[] a = new int[rootWrapper.Count];

            for (int i = 0; i < a.Length; i++)
            {
                PdfCosNumber n = rootWrapper[i] as PdfCosNumber;
                a[i] = (int)n.Value;
            }

            return a;
        }

        internal double[] LoadConfig()
        {
            // Elements that are not numbers leave their slot at 0.0.
            double[] a = new double[rootWrapper.Count];

            for (int i = 0; i < a.Length; i++)
            {
                PdfCosNumber n = rootWrapper[i] as PdfCosNumber;
                if (n != null)
                {
                    a[i] = n.Value;
                }
            }

            return a;
        }


        internal override void ChangeToolbox(DockingPaneHelper currentUserData, long nameID)
        {
            Mivoza.Pdf.Pcl.ControlSerializer.AddToolbar(currentUserData.InputStream, "[");

            for (int i = 0; i < rootWrapper.Count; i++)
            {
                // Dictionary containers are written as their DisposeDatabase followed by '0 R'
                // instead of inline; other elements write themselves with nameID passed on
                // unchanged, then a space.
                PdfCosDictionaryContainer n = rootWrapper[i] as  PdfCosDictionaryContainer;
                if (n != null)
                {
                    Mivoza.Pdf.Pcl.ControlSerializer.GenerateBitmap(currentUserData.InputStream, n.DisposeDatabase);
                    Mivoza.Pdf.Pcl.ControlSerializer.AddToolbar(currentUserData.InputStream, "0 R ");
                }
                else
                {
                    rootWrapper[i].ChangeToolbox(currentUserData, nameID);
                    Mivoza.Pdf.Pcl.ControlSerializer.AddToolbar(currentUserData.InputStream, " ");
                }
            }

            Mivoza.Pdf.Pcl.ControlSerializer.AddToolbar(currentUserData.InputStream, "]");
        }


        /// <summary>
        /// Lets each element release its own content first, then empties the list; the array itself
        /// stays usable.
        /// </summary>
        internal override void RebuildContext()
        {
            for (int a = 0; a < rootWrapper.Count; a++)
            {
                rootWrapper[a].RebuildContext();
            }

            rootWrapper.Clear();
        }


        /// <summary>
        /// Deep copy: each element is copied by its own AllocateDeployment, and the copy starts
        /// marked as changed.
        /// </summary>
        internal override PdfCosObject AllocateDeployment()
        {
            PdfCosArray a = new PdfCosArray();
            for (int i = 0; i < rootWrapper.Count; i++)
            {
                a.Add(rootWrapper[i].AllocateDeployment());
            }

            return a;

        }

        protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            PdfCosArray a = objectToMatch as PdfCosArray;
            if (a == null)
            {
                return false;
            }

            // Arrays of different lengths never match; otherwise elements are compared pairwise in
            // order, so the same elements in another order do not match.
            if (a.Length != this.Length) return false;

            for (int i = 0; i < this.Length; i++)
            {
                PdfCosObject n = a.SplitConnection(i);
                PdfCosObject c = this.SplitConnection(i);
                if (!c.IsLogicalMatch(n)) return false;
            }

            return true;
        }

        public override string ToString()
        {
            StringBuilder a = new StringBuilder();

            a.Append("[");
            for (int i = 0; i < rootWrapper.Count; i++)
            {
                PdfCosDictionaryContainer n = rootWrapper[i] as PdfCosDictionaryContainer;
                if (n != null)
                {
                    // Unlike ChangeToolbox, falls back to UpdateSymbol when DisposeDatabase is 0.
                    // Every element is followed by one space, so two elements give '[a b ]'.
                    a.AppendFormat(CultureInfo.InvariantCulture, "{0} 0 R ", n.DisposeDatabase != 0 ? n.DisposeDatabase : n.UpdateSymbol);
                }
                else
                {
                    a.AppendFormat(CultureInfo.InvariantCulture, "{0} ", rootWrapper[i].ToString());
                }
            }

            a.Append("]");

            return a.ToString();

        }
    }

    public class PdfCosBinaryString : PdfCosObject
    {
        /// <summary>
        /// Raw bytes held by reference; the constructor and the setter store the caller's array
        /// without copying.
        /// </summary>
        private byte[] dataAvailable;

        public PdfCosBinaryString()
        {
            this.type = PdfCosObjectType.String;
        }

        public PdfCosBinaryString(byte[] value)
            : this()
        {
            this.dataAvailable = value;
        }

        public byte[] Value
        {
            get
            {
                return dataAvailable;
            }
            set
            {
                dataAvailable = value;
            }
        }

        /// <summary>
        /// Text form: each byte as two uppercase hex digits inside angle brackets, e.g. bytes 0x0A
        /// and 0xFF give &lt;0AFF&gt;; null data gives &lt;&gt;.
        /// </summary>
        public override string ToString()
        {
            StringBuilder a = new StringBuilder();

            if (dataAvailable != null)
            {
                for (int i = 0; i < dataAvailable.Length; i++)
                {
                    a.AppendFormat("{0:X02}", dataAvailable[i]);
                }
            }

            return "<" + a.ToString() + ">";
        }


        internal override void ChangeToolbox(DockingPaneHelper currentUserData, long nameID)
        {
            String a = "0123456789ABCDEF";
            int b = 0;
            // The bytes written are the ones SecurityHandler.ExitAssembly returns for the stored
            // data and nameID, not the stored bytes themselves; a null result writes just <>.
            byte[] c = currentUserData.SecurityHandler.ExitAssembly(dataAvailable, (int)nameID, 0);

            currentUserData.InputStream.WriteByte((byte)'<');
            if (c != null)
            {
                for (int i = 0; i < c.Length; i++)
                {
                    // High nibble first, then low, each looked up in the hex digit table, e.g.
                    // 0x3C writes '3' then 'C'.
                    b = (c[i] >> 4) & 0xF;
                    currentUserData.InputStream.WriteByte((byte)a[b]);

                    b = c[i] & 0xF;
                    currentUserData.InputStream.WriteByte((byte)a[b]);
                }
            }
            currentUserData.InputStream.WriteByte((byte)'>');
        }



        /// <summary>
        /// Reports no match for any argument, itself included.
        /// </summary>
        protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            return false;
        }

        internal override PdfCosObject AllocateDeployment()
        {

            // The copy shares the same byte array.
            return new PdfCosBinaryString(this.dataAvailable);
        }
    }
}
