/*
 * Attribute carrying four settings, which can be put on assemblies, types, members, parameters and
 * delegates. Because multiple use is allowed, one target can carry several instances, and since it
 * is not inherited, derived classes do not pick it up from their base.
 */
using System;
using System.Reflection;

namespace Mivoza.Pdf.Pcl
{
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class |
		AttributeTargets.Struct | AttributeTargets.Interface |
		AttributeTargets.Parameter | AttributeTargets.Delegate |
		AttributeTargets.Field | AttributeTargets.Enum |
		AttributeTargets.Event | AttributeTargets.Method |
		AttributeTargets.Property,
		Inherited = false, AllowMultiple = true)]
	public class ToolboxScope : Attribute
	{
		/// <summary>
		/// Initial values apply whenever the attribute is used without the matching named argument:
		/// the three flags start true and Feature starts as "default".
		/// </summary>
		private bool _applyToMembers = true;
		private bool _exclude = true;
		private string _feature = "default";
		private bool _strip = true;

		/// <summary>
		/// Default is
		/// <value>True</value>
		/// </summary>
		public bool Exclude
		{
			get { return _exclude; }
			set { _exclude = value; }
		}

		/// <summary>
		/// Default value is <value>"default"</value>
		/// </summary>
		public string Feature
		{
			get { return _feature; }
			set { _feature = value; }
		}

		/// <summary>
		/// Default is
		///  <value>True</value>
		/// </summary>
		public bool ApplyToMembers
		{
			get { return _applyToMembers; }
			set { _applyToMembers = value; }
		}

		/// <summary>
		/// Default is
		///<value>True</value>
		/// </summary>
		public bool StripAfterObfuscation
		{
			get { return _strip; }
			set { _strip = value; }
		}
	}
}
