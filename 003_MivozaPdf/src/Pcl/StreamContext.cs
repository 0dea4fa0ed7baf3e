/*
 * Keeps a portfolio's collection dictionary in step with the wrapper objects for its sort, schema
 * and folder entries. It either builds a fresh dictionary typed as Collection, or wraps a loaded
 * one and turns its /Sort, /Schema and /Folders sub-dictionaries into wrappers. After that, each
 * wrapper property setter stores the object and also writes or clears the matching dictionary
 * entry. ContainerElement therefore reflects whatever was assigned through those setters. The view
 * mode has no field and is read from and written to the dictionary directly.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Portfolios;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// Wraps the collection dictionary of a portfolio: view mode, sort information, schema and folders.
    /// </summary>
    internal class StreamContext
    {
        /// <summary>
        /// Underlying collection dictionary; every field here except m_defaultDocument mirrors one
        /// of its entries.
        /// </summary>
        private PdfCosDictionary m_streamData;
        /// <summary>
        /// Held only in memory; nothing in this class writes it to the dictionary.
        /// </summary>
        private PdfPortfolioItem m_defaultDocument;
        private PdfPortfolioSortInformation m_sort;
        private PdfPortfolioAttributeDefinitions m_schema;
        private PdfPortfolioFolder m_folders;
        /// <summary>
        /// Initialize a new instance of the StreamContext class.
        /// </summary>
        internal StreamContext()
        {
            this.m_streamData = new PdfCosDictionary();
            this.m_streamData[PdfNames.Type] = PdfNames.Collection;
            // Assigning through the property setter, not the field, also links the new root
            // folder's dictionary under /Folders; m_folders is still null here, so the setter's
            // change check passes.
            Folders = new PdfPortfolioFolder();
        }

        internal StreamContext(PdfCosDictionary streamData)
        {
            // The given dictionary is kept by reference, so later setter writes change the loaded
            // dictionary itself.
            m_streamData = streamData;
            PdfCosDictionary sortData = m_streamData[PdfNames.Sort] as PdfCosDictionary;
            if (sortData != null)
            {
                // The field is set directly because the entry already sits in the dictionary; only
                // a missing /Folders entry needs writing back.
                m_sort = new PdfPortfolioSortInformation(sortData);
            }
            PdfCosDictionary schemaData = m_streamData[PdfNames.Schema] as PdfCosDictionary;
            if (schemaData != null)
            {
                m_schema = new PdfPortfolioAttributeDefinitions(schemaData);
            }
            PdfCosDictionary foldersData = m_streamData[PdfNames.Folders] as PdfCosDictionary;
            if (foldersData != null)
            {
                m_folders = new PdfPortfolioFolder(foldersData);
            }
            else
            {
                // With no /Folders entry, an empty root folder is created and added to the loaded
                // dictionary through the setter, so Folders is non-null after either constructor.
                Folders = new PdfPortfolioFolder();
            }
        }

        internal PdfCosDictionary ContainerElement
        {
            get
            {
                return this.m_streamData;
            }
        }

        internal PdfPortfolioDisplayMode ComponentDisplayMode
        {
            get
            {
                PdfPortfolioDisplayMode displayMode = PdfPortfolioDisplayMode.Details;
                // Any result other than "/T" or "/H", including the "/D" passed as the second
                // argument, yields Details.
                string displayModeName = this.m_streamData.EditComponent("/View", "/D");
                switch (displayModeName)
                {
                    case "/D":
                        {
                            displayMode = PdfPortfolioDisplayMode.Details;
                            break;
                        }
                    case "/T":
                        {
                            displayMode = PdfPortfolioDisplayMode.Tile;
                            break;
                        }
                    case "/H":
                        {
                            displayMode = PdfPortfolioDisplayMode.Hidden;
                            break;
                        }
                }
                return displayMode;
            }
            set
            {
                // The name is built from the enum member's first letter: Details gives "/D", Tile
                // "/T" and Hidden "/H", the same names the getter matches.
                string pdfValue = "/" + value.ToString().Substring(0, 1);
                this.m_streamData[PdfNames.View] = PdfNames.GetMatchingName(pdfValue);
            }
        }

        internal PdfPortfolioItem DefaultDocument
        {
            get
            {
                return this.m_defaultDocument;
            }
            set
            {
                this.m_defaultDocument = value;
            }
        }

        internal PdfPortfolioSortInformation Sort
        {
            get
            {
                return this.m_sort;
            }

            set
            {
                // When the value compares equal to the current one nothing is written; otherwise
                // the wrapper's AddToolbar value goes under /Sort, and null clears the entry.
                if (m_sort != value)
                {
                    this.m_sort = value;
                    if (m_sort != null)
                    {
                        this.m_streamData[PdfNames.Sort] = this.m_sort.AddToolbar;
                    }
                    else
                    {
                        this.m_streamData[PdfNames.Sort] = null;
                    }
                }
            }
        }

        internal PdfPortfolioAttributeDefinitions Schema
        {
            get
            {
                return this.m_schema;
            }
            set
            {
                // As with Sort: the schema's CosDictionary is stored under /Schema, or the entry
                // is set to null when the schema is removed.
                if (m_schema != value)
                {
                    this.m_schema = value;
                    if (m_schema != null)
                    {
                        this.m_streamData[PdfNames.Schema] = this.m_schema.CosDictionary;
                    }
                    else
                    {
                        this.m_streamData[PdfNames.Schema] = null;
                    }
                }
            }
        }

        internal PdfPortfolioFolder Folders
        {
            get
            {
                return this.m_folders;
            }
            set
            {
                if (m_folders != value)
                {
                    this.m_folders = value;
                    if (m_folders != null)
                    {
                        // The root folder's ContainerElement goes under /Folders, and its /Child
                        // chain is where PdfPortfolioFolderCollection reads and writes the
                        // subfolders.
                        this.m_streamData[PdfNames.Folders] = this.m_folders.ContainerElement;
                    }
                    else
                    {
                        this.m_streamData[PdfNames.Folders] = null;
                    }
                }
            }
        }
    }
}
