/*
 * Wraps a PDF action dictionary and keeps its /Next chain of follow-up actions in step with a
 * managed PdfActionCollection. The protected constructor turns a single /Next dictionary into a
 * one-element array, so the collection always wraps an array. CreateAction picks the concrete
 * subclass from the /S name. Each subclass constructor runs this base constructor, so nested /Next
 * entries are built recursively through the collection. Setting Actions stores the collection's
 * own backing array in the dictionary, so later edits to the collection land in /Next.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Actions
{
    /// <summary>
    /// Represents base class for action.
    /// </summary>
    public abstract class PdfAction
    {
        /// <summary>
        /// The dictionary every property reads and writes; the constructor stores the reference it
        /// is given.
        /// </summary>
        private PdfCosDictionary cosAction;
        /// <summary>
        /// Stays null when the dictionary has neither a /Next array nor a /Next dictionary, so
        /// Actions returns null for such an action.
        /// </summary>
        private PdfActionCollection nextActions;

        /// <summary>
        /// Initialized new instance of PdfAction class.
        /// </summary>
        protected PdfAction()
            : this(new PdfCosDictionary())
        {
        }

        /// <summary>
        /// Initializes new instance of PdfAction class from an action dictionary.
        /// </summary>
        protected PdfAction(PdfCosDictionary cosAction)
        {
            this.cosAction = cosAction;

            // /Next may hold an array of actions or one action dictionary; both casts are tried,
            // and any other value leaves both null and is ignored.
            var next = cosAction[PdfNames.Next] as PdfCosArray;
            var nextDict = cosAction[PdfNames.Next] as PdfCosDictionary;

            if (next == null)
            {
                if (nextDict != null)
                {
                    // A lone dictionary is wrapped in a new array that replaces the original
                    // entry, so the dictionary and the collection share that one array from here
                    // on.
                    next = new PdfCosArray();
                    next.Add(nextDict);
                    cosAction[PdfNames.Next] = next;
                }
            }

            if (next != null)
            {
                nextActions = new PdfActionCollection(next);
            }
        }

        /// <summary>
        /// Gets the underlying action dictionary.
        /// </summary>
        public PdfCosDictionary CosAction
        {
            get
            {
                return this.cosAction;
            }
        }

        /// <summary>
        /// Gets or sets the PdfActionCollection.
        /// </summary>
        public PdfActionCollection Actions
        {
            get
            {
                return nextActions;
            }
            set
            {
                nextActions = value;
                if (value != null)
                {
                    // Stores the collection's backing array itself, so adding or removing actions
                    // in the collection afterwards changes /Next directly.
                    cosAction[PdfNames.Next] = value.AddToolbar;
                }
                else
                {
                    cosAction[PdfNames.Next] = null;
                }
            }
        }

        /// <summary>
        /// Creates the action matching the type of the action dictionary.
        /// </summary>
        public static PdfAction CreateAction(PdfCosDictionary cosAction)
        {
            PdfAction item = null;
            if (cosAction != null)
            {
                // /S is read with an empty default, so a missing entry or an unrecognized type
                // matches no branch and null is returned.
                var actionType = cosAction.EditComponent(@"/S", @"");

                if (actionType == @"/GoTo")
                {
                    item = new PdfGoToAction(cosAction);
                }
                else if (actionType == @"/GoToR")
                {
                    item = new PdfRemoteGoToAction(cosAction);
                }
                else if (actionType == @"/Launch")
                {
                    item = new PdfLaunchAction(cosAction);
                }
                else if (actionType == @"/URI")
                {
                    item = new PdfUriAction(cosAction);
                }
                else if (actionType == @"/JavaScript")
                {
                    item = new PdfJavaScriptAction(cosAction);
                }
                else if (actionType == @"/SubmitForm")
                {
                    item = new PdfSubmitFormAction(cosAction);
                }
                else if (actionType == @"/ResetForm")
                {
                    item = new PdfResetFormAction(cosAction);
                }
                else if (actionType == @"/Hide")
                {
                    item = new PdfHideAction(cosAction);
                }
                else if (actionType == @"/Named")
                {
                    item = new PdfNamedAction(cosAction);
                }
                else if (actionType == @"/GoTo3DView")
                {
                    item = new PdfGoTo3DViewAction(cosAction);
                }
            }

            return item;
        }
    }
}
