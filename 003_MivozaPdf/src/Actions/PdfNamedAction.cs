/*
 * Maps the /N name of a named action to and from the PdfActionName enumeration; a newly built
 * action starts as NextPage.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Actions
{
    /// <summary>
    /// Represents an action to execute standart PDF commands.
    /// </summary>
    public class PdfNamedAction : PdfAction
    {
        /// <summary>
        /// Initializes new instance of the PdfNamedAction.
        /// </summary> 
        public PdfNamedAction()
        {
            this.CosAction[PdfNames.S] = PdfNames.Named;
            // Gives a freshly built action a valid /N entry from the start.
            this.NamedAction = PdfActionName.NextPage;
        }

        internal PdfNamedAction(PdfCosDictionary cosAction) : base(cosAction)
        {
        }

        /// <summary>
        /// Gets or sets one of the predefined values for the action name.
        /// </summary>
        public PdfActionName NamedAction
        {
            get
            {
                // FirstPage is the fallback, so a missing /N or any name other than the five
                // matched here reads as FirstPage.
                PdfActionName actionName = PdfActionName.FirstPage;
                var action = this.CosAction.EditComponent(@"/N", @"");

                if (action == @"/FirstPage")
                {
                    actionName = PdfActionName.FirstPage;
                }
                else if (action == @"/LastPage")
                {
                    actionName = PdfActionName.LastPage;
                }
                else if (action == @"/NextPage")
                {
                    actionName = PdfActionName.NextPage;
                }
                else if (action == @"/PrevPage")
                {
                    actionName = PdfActionName.PrevPage;
                }
                else if (action == @"/Print")
                {
                    actionName = PdfActionName.Print;
                }

                return actionName;
            }
            set
            {
                // The enum member name becomes the PDF name; for example, PdfActionName.PrevPage
                // gives /PrevPage, which is looked up through PdfNames.GetMatchingName.
                var name = PdfNames.GetMatchingName(@"/" + value.ToString());
                this.CosAction[PdfNames.N] = name;
            }
        }
    }
}
