/*
 * Wraps a media rendition dictionary and exposes its clip, its name and two play settings stored
 * in a nested chain of dictionaries, P then BE. The Repeat and Duration setters create P and BE on
 * demand and write only when the new value differs from what the getter currently reports, so
 * setting a value equal to the current one adds nothing. Duration uses -1 to mean there is no D
 * entry, 0 for the F form and any positive value for the timed T form.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Pcl
{
    class MediaRendition
    {
        PdfCosDictionaryContainer cosDictionary;
        MediaClipData mediaClip;

        #region constructors

        /// <summary>
        /// Chains to the reading constructor with an empty container, so mediaClip starts null
        /// before the defaults below are written. Setting Repeat to false changes nothing here,
        /// because the getter already reports false when P is missing.
        /// </summary>
        internal MediaRendition()
            : this(new PdfCosDictionaryContainer())
        {
            this.cosDictionary[PdfNames.Type] = PdfNames.Rendition;
            this.cosDictionary[PdfNames.S] = PdfNames.MR;

            this.MediaClip = new MediaClipData();

            this.Repeat = false;
        }


        internal MediaRendition(PdfCosDictionaryContainer cosDictionary)
        {
            this.cosDictionary = cosDictionary;

            // A loaded rendition wraps its media clip too, so the clip properties can be read.
            PdfCosDictionaryContainer clipDictionary = cosDictionary[PdfNames.C] as PdfCosDictionaryContainer;
            // Only a C entry that is a PdfCosDictionaryContainer is wrapped; a plain dictionary
            // there leaves MediaClip null.
            if (clipDictionary != null)
            {
                this.mediaClip = new MediaClipData(clipDictionary);
            }
        }

        #endregion constructors
        //===================================
        // properties

        #region internal properties

        internal PdfCosDictionaryContainer CosDictionary
        {
            get
            {
                return this.cosDictionary;
            }
        }


        internal string Name
        {
            get
            {
                return cosDictionary.EditComponent("/N", "");
            }
            // A null name removes N instead of storing a string.
            set
            {
                if (value != null)
                {
                    cosDictionary[PdfNames.N] = new PdfCosString(value);
                }
                else
                {
                    cosDictionary[PdfNames.N] = null;
                }
            }
        }


        internal MediaClipData MediaClip
        {
            get
            {
                return this.mediaClip;
            }
            set
            {
                // The wrapper and the C entry are kept together; null removes C.
                this.mediaClip = value;
                if (mediaClip != null)
                {
                    this.cosDictionary[PdfNames.C] = this.mediaClip.CosDictionary;
                }
                else
                {
                    this.cosDictionary[PdfNames.C] = null;
                }
            }
        }


        /// <summary>
        /// Gets or sets whether renditions shall be played continuously rather than stopping after having played once.
        /// </summary>
        internal bool Repeat
        {
            // A missing P, BE or C entry reads as false, and C itself is read through
            // DisconnectEmulator.
            get
            {
                bool repeat = false;

                PdfCosDictionary playerCosDictionary = cosDictionary[PdfNames.P] as PdfCosDictionary;

                if (playerCosDictionary != null)
                {
                    PdfCosDictionary repeatCosDictionary = playerCosDictionary[PdfNames.BE] as PdfCosDictionary;
                    if (repeatCosDictionary != null)
                    {
                        repeat = repeatCosDictionary.DisconnectEmulator("/C", false);
                    }
                }

                return repeat;
            }
            set
            {
                // Skips writing when the value is unchanged, so a no-op set creates no empty P or
                // BE dictionaries.
                if (value != this.Repeat)
                {
                    PdfCosDictionary playerCosDictionary = cosDictionary[PdfNames.P] as PdfCosDictionary;
                    if (playerCosDictionary == null)
                    {
                        playerCosDictionary = new PdfCosDictionary();
                        cosDictionary[PdfNames.P] = playerCosDictionary;
                    }

                    PdfCosDictionary repeatCosDictionary = playerCosDictionary[PdfNames.BE] as PdfCosDictionary;
                    if (repeatCosDictionary == null)
                    {
                        repeatCosDictionary = new PdfCosDictionary();
                        playerCosDictionary[PdfNames.BE] = repeatCosDictionary;
                    }

                    repeatCosDictionary[PdfNames.C] = new PdfCosBoolean(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum play duration in seconds for the media.
        /// </summary>
        internal double Duration
        {
            // Walks P, then BE, then D; any missing level yields -1. An S of /F yields 0, an S of
            // /T yields the V of the T dictionary (or -1 when T is missing), and any other S
            // yields -1.
            get
            {
                double duration = -1;

                PdfCosDictionary playerCosDictionary = cosDictionary[PdfNames.P] as PdfCosDictionary;

                if (playerCosDictionary != null)
                {
                    PdfCosDictionary repeatCosDictionary = playerCosDictionary[PdfNames.BE] as PdfCosDictionary;
                    if (repeatCosDictionary != null)
                    {
                        PdfCosDictionary durationTimerCosDictionary = repeatCosDictionary[PdfNames.D] as PdfCosDictionary;

                        if (durationTimerCosDictionary != null)
                        {
                            string durationLimitationType = durationTimerCosDictionary.EditComponent("/S", "");

                            if (durationLimitationType == "/T")
                            {
                                PdfCosDictionary limitTimerDictionary = durationTimerCosDictionary[PdfNames.T] as PdfCosDictionary;

                                if (limitTimerDictionary != null)
                                {
                                    duration = limitTimerDictionary.GenerateMemory("/V", -1d);
                                }
                            }
                            else if (durationLimitationType == "/F")
                            {
                                duration = 0;
                            }
                        }
                    }
                }

                return duration;
            }
            set
            {
                // The only value accepted below zero is -1, which removes the duration entry
                // instead of storing a number.
                if (value < 0 && value != -1)
                {
                    throw new ArgumentOutOfRangeException("Duration", "Duration cannot be less than 0.");
                }

                // Example: on a rendition with no D, setting 2.5 creates P, BE and D, sets D's S
                // to T and adds a T dictionary holding S set to S and V set to 2.5, which the
                // getter then reads back as 2.5.
                if (value != this.Duration)
                {
                    PdfCosDictionary playerCosDictionary = cosDictionary[PdfNames.P] as PdfCosDictionary;
                    if (playerCosDictionary == null)
                    {
                        playerCosDictionary = new PdfCosDictionary();
                        cosDictionary[PdfNames.P] = playerCosDictionary;
                    }

                    PdfCosDictionary repeatCosDictionary = playerCosDictionary[PdfNames.BE] as PdfCosDictionary;
                    if (repeatCosDictionary == null)
                    {
                        repeatCosDictionary = new PdfCosDictionary();
                        playerCosDictionary[PdfNames.BE] = repeatCosDictionary;
                    }

                    PdfCosDictionary durationTimerCosDictionary = repeatCosDictionary[PdfNames.D] as PdfCosDictionary;

                    // A missing D is created only for a real duration; -1 with no D leaves it
                    // absent.
                    if (durationTimerCosDictionary == null)
                    {
                        if (value != -1)
                        {
                            durationTimerCosDictionary = new PdfCosDictionary();
                            repeatCosDictionary[PdfNames.D] = durationTimerCosDictionary;
                        }
                    }
                    else
                    {
                        // Setting -1 on an existing D deletes it through ReduceDirectory and
                        // clears the local, so the writes below are skipped.
                        if (value == -1)
                        {
                            durationTimerCosDictionary = null;

                            repeatCosDictionary.ReduceDirectory("/D");
                        }
                    }

                    if (durationTimerCosDictionary != null)
                    {
                        // Zero switches to the F form and drops any T dictionary left from an
                        // earlier timed value.
                        if (value == 0)
                        {
                            durationTimerCosDictionary[PdfNames.S] = PdfNames.F;
                            durationTimerCosDictionary[PdfNames.T] = null;
                        }
                        else
                        {
                            durationTimerCosDictionary[PdfNames.S] = PdfNames.T;

                            PdfCosDictionary limitTimerDictionary = durationTimerCosDictionary[PdfNames.T] as PdfCosDictionary;

                            // An existing T dictionary is reused, so only its V changes.
                            if (limitTimerDictionary == null)
                            {
                                limitTimerDictionary = new PdfCosDictionary();
                                limitTimerDictionary[PdfNames.S] = PdfNames.S;
                                durationTimerCosDictionary[PdfNames.T] = limitTimerDictionary;
                            }

                            limitTimerDictionary[PdfNames.V] = new PdfCosNumber(value);
                        }
                    }
                }
            }
        }
        #endregion internal properties
    }
}
