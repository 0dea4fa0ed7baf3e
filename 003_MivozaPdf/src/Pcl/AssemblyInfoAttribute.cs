/*
 * An attribute that accepts one string argument and stores nothing from it.
 */
using System;
namespace Mivoza.Pdf.Pcl
{
    internal class AssemblyInfoAttribute : Attribute
    { 
        public AssemblyInfoAttribute (string str) {}
    }
} 
