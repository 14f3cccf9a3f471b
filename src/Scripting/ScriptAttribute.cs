/*
 * Marks methods that ScriptMgr registers in Lua under Name, with Description and the Parameters
 * strings used only to build help text.
 */
using System;

namespace SollaLin.Scripting
{
	/// <summary>
	/// Script attribute used to declare functions to expose to LUA
	/// </summary>
	[AttributeUsageAttribute( AttributeTargets.Method, AllowMultiple = true, Inherited = true )]
	public class ScriptAttribute : Attribute
	{
		/// <summary>
		/// Chains to the two-argument constructor, then replaces its empty Parameters.
		/// </summary>
		public ScriptAttribute( string name, string desc, params string[] parameters ) : this( name, desc )
		{
			Parameters = parameters;
		}
	
		public ScriptAttribute( string name, string desc )
		{
			Name = name;
			Description = desc;
			Parameters = new string[ 0 ];
		}
	
		public string Name { get; private set; }
		
		public string Description { get; private set; }
		
		public string[] Parameters { get; private set; }
	}
}
