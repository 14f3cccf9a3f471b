using System;
using OpenTK.Input;

using SollaLin.Game.Objects;

using LuaInterface;

namespace SollaLin.Scripting
{
	/// <summary>
	/// Sets the constants that the script functions take as Lua tables of enum values, e.g.
	/// ObjectFlags.OnGround for static/dynamic and Key.W for KeyState/HookKeys.
	/// </summary>
	public static class SharedFunctions
	{
		public static void SetConstants( Lua lua )
		{
			SetEnum( lua, typeof( ObjectFlags ) );
			SetEnum( lua, typeof( Key ) );
		}

		private static void SetEnum( Lua lua, Type type )
		{
			lua.DoString( type.Name + " = {}" );
			foreach( string name in Enum.GetNames( type ) )
				lua[type.Name + "." + name] = Enum.Parse( type, name );
		}
	}
}
