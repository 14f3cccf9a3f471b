// Stand-in for LuaInterface, which no registry serves: only the members that SollaLin calls,
// handing on to NLua (Lua 5.4). NLua's script errors come out as LuaInterface.LuaException.
using System;
using System.Reflection;

namespace LuaInterface
{
	public class LuaException : Exception
	{
		public LuaException( string message, Exception inner ) : base( message, inner ) { }
	}

	public struct LuaDebug
	{
		public string namewhat;
	}

	public class DebugHookEventArgs : EventArgs
	{
		public LuaDebug LuaDebug { get; private set; }

		public DebugHookEventArgs( LuaDebug debug ) { LuaDebug = debug; }
	}

	public class Lua : IDisposable
	{
		readonly NLua.Lua m_Lua = new NLua.Lua();

		public event EventHandler<DebugHookEventArgs> DebugHook;

		public Lua()
		{
			// Strings cross as UTF-8, so characters such as 'ß' and '§' reach the scripts.
			m_Lua.State.Encoding = System.Text.Encoding.UTF8;
			m_Lua.DebugHook += ( sender, e ) =>
			{
				if( DebugHook != null )
					DebugHook( this, new DebugHookEventArgs( new LuaDebug { namewhat = e.LuaDebug.NameWhat } ) );
			};
		}

		public object this[string name]
		{
			get { return m_Lua[name]; }
			set { m_Lua[name] = value; }
		}

		public object[] DoString( string chunk )
		{
			return DoString( chunk, "chunk" );
		}

		public object[] DoString( string chunk, string chunkName )
		{
			try
			{
				return m_Lua.DoString( chunk, chunkName );
			}
			catch( NLua.Exceptions.LuaException e )
			{
				throw new LuaException( e.Message, e );
			}
		}

		public void RegisterFunction( string path, object target, MethodBase function )
		{
			m_Lua.RegisterFunction( path, target, function );
		}

		public void Dispose()
		{
			m_Lua.Dispose();
		}
	}
}
