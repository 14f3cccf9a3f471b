/*
 * Owns the single Lua state. Start creates it, registers every method marked with ScriptAttribute
 * found by reflection in the executing assembly, sets shared constants, then runs each file from
 * the scripts content folder in sorted order. Registered names and attributes are kept for listing
 * commands and building help lines. The other members use Interface, so Start must run first.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

using SollaLin.Core;

using LuaInterface;

namespace SollaLin.Scripting
{
	public static class ScriptMgr
	{
		/// <summary>
		/// Maps each Lua name to its attribute; the first method linked under a name keeps it.
		/// </summary>
		private static readonly Dictionary<string, ScriptAttribute> m_LinkedFunctions = new Dictionary<string,ScriptAttribute>();
	
		public static Lua Interface { get; private set; }
	
		/// <summary>
		/// Starts the script manager
		/// </summary>
		public static void Start()
		{
			Log.Lua("Initialising LUA...");
			Interface = new Lua();
			Interface.DebugHook += OnDebug;
	
			// Functions are linked before scripts load so that script code can call them as it
			// runs.
			LinkFunctions();
			SharedFunctions.SetConstants( Interface );
			
			Log.Lua( "Loading scripts..." );
			foreach( string script in ContentMgr.GetFilesSorted("scripts") )
				LoadScript( script, ContentMgr.GetFile( "scripts", script ) );
		}
		
		public static void LoadScript( string name, Stream s )
		{
			Log.Lua( "Loading Script: " + name );
			// Lua errors are logged and loading goes on with the next script; disposing the reader
			// also closes the stream.
			try
			{
				using( StreamReader reader = new StreamReader( s ) )
					Interface.DoString( reader.ReadToEnd(), name );
			}
			catch( LuaException e )
			{
				Log.Error( "{0}", e.Message );
			}
		}
		
		public static IEnumerable<string> GetCommands()
		{
			return m_LinkedFunctions.Keys;
		}
		
		public static string GetDescription( string cmd )
		{
			if( !m_LinkedFunctions.ContainsKey( cmd ) )
				return "Unknown command: " + cmd;
			
			ScriptAttribute sa = m_LinkedFunctions[cmd];
			// E.g. RunCode's attribute gives "code(string code) - Run Code".
			return sa.Name + "(" + String.Join(", ", sa.Parameters) +") - " + sa.Description;
		}
		
		#region External functions
		/// <summary>
		/// Exposed to Lua itself, so scripts and the command list can run any code string.
		/// </summary>
		[Script( "code", "Run Code", "string code" )]
		public static void RunCode( string code )
		{
			try
			{
				Interface.DoString( code );
			}
			catch( LuaException e )
			{
				Log.Error( "{0}", e.Message );
			}
		}
		#endregion
		
		private static void OnDebug( object sender, DebugHookEventArgs e )
		{
			Log.Warning( "[lua] " + e.LuaDebug.namewhat );
		}
	
		private static void LinkFunctions()
		{
			Log.Debug( "* Looking for lua functions..." );
			foreach( Type t in System.Reflection.Assembly.GetExecutingAssembly().GetTypes() ) {
				// Look for methods with ScriptAttribute
				foreach( MethodInfo method in t.GetMethods( BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic ) ) {
					foreach( ScriptAttribute attrib in method.GetCustomAttributes( typeof( ScriptAttribute ), false ) ) {
						LinkFunction( attrib, method );
					}
				}
			}
		}
		
		/// <summary>
		/// Links the function to LUA
		/// </summary>
		private static void LinkFunction( ScriptAttribute attrib, MethodInfo method )
		{
			Log.Debug( "** Linking " + method + " -> " + attrib.Name );
			// Later duplicates are skipped with a warning, so which method wins follows reflection
			// order.
			if( m_LinkedFunctions.ContainsKey( attrib.Name ) ) {
				Log.Warning( "** Warning: duplicate lua function: " + attrib.Name );
				return;
			}
			
			Interface.RegisterFunction(
				attrib.Name,
				(method.IsStatic ? null : method.DeclaringType ),
				method
			);
			
			m_LinkedFunctions.Add( attrib.Name, attrib );
		}
	}
}
