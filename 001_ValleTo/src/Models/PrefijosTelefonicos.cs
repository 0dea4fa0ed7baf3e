/*
 * Describes a record whose identity is its ID alone: both Equals overloads return false for null,
 * true for the same instance, and otherwise compare ID, so two records with ID 5 but different
 * prefijo or pais are equal.
 */
using System;

namespace ValleTo.Models
{
    public class PrefijosTelefonicos : IEquatable<PrefijosTelefonicos>
    {
        public int ID { get; set; }
        public String prefijo { get; set; }
        public String pais { get; set; }
        public String url { get; set; }
        public int secuencia { get; set; }
        /// <summary>
        /// Nullable shorts, so an unset bound stays null rather than 0.
        /// </summary>
        public Nullable<short> minimo { get; set; }
        public Nullable<short> maximo { get; set; }

        public override bool Equals(Object obj)
        {
            //Check for null and compare run-time types.
            if ((obj == null))
            {
                return false;
            }

            if (Object.ReferenceEquals(obj, this))
            {
                return true;
            }


            // The as-cast yields null for any other type, so comparing with an object that is not
            // a PrefijosTelefonicos returns false instead of throwing.
            PrefijosTelefonicos objTemp = obj as PrefijosTelefonicos;

            return objTemp != null && this.ID == objTemp.ID;

        }

        /// <summary>
        /// This is the typed overload from IEquatable, which List&lt;T&gt;.Contains and similar
        /// lookups call through EqualityComparer&lt;T&gt;.Default.
        /// </summary>
        public bool Equals(PrefijosTelefonicos obj)
        {
            //Check for null and compare run-time types.
            if ((obj == null))
            {
                return false;
            }

            if (Object.ReferenceEquals(obj, this))
            {
                return true;
            }
            PrefijosTelefonicos objTemp = obj as PrefijosTelefonicos;

            if (objTemp != null)
            {
                PrefijosTelefonicos p = (PrefijosTelefonicos)obj;
                return (this.ID == p.ID);
            }

            return false;


        }

    }
}
