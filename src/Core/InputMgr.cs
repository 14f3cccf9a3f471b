/*
 * Turns OpenTK keyboard events into key callbacks that also carry a character. KeyUp and KeyDown
 * handlers queue OnKeyChanged through TaskMgr.AddTaskLUA instead of running it inside the event.
 * OnKeyChanged maps the key through ToChar and the AltGr and shift tables, then calls the
 * exclusive hook if one is set and otherwise the subscribers. Start must run first; until then
 * State has no keyboard and Mouse is null.
 */
using System;
using System.Runtime.CompilerServices;
using OpenTK;
using OpenTK.Input;

using SollaLin.Scripting;

namespace SollaLin.Core
{
	public static class InputMgr
	{
		static OpenTK.Input.KeyboardDevice m_Keyboard;

		#region Keyboard
		static KeyDelegate m_KeyChanged;
		public delegate void KeyDelegate( Key k, string c, bool pressed );

		/// <summary>
		/// While set, it alone receives key changes and the KeyChanged subscribers get none.
		/// </summary>
		public static KeyDelegate KeyChangedExclusive { get; set; }

		public static event KeyDelegate KeyChanged {
			[MethodImpl( MethodImplOptions.Synchronized )]
			add {
				m_KeyChanged += value;
			}
			[MethodImpl( MethodImplOptions.Synchronized )]
			remove {
				m_KeyChanged -= value;
			}
		}

		public static void Start( GameWindow window ) {
			m_Keyboard = window.Keyboard;
			m_Mouse = window.Mouse;
			// Auto-repeat makes a held key send repeated pressed callbacks.
			m_Keyboard.KeyRepeat = true;

			m_Keyboard.KeyUp += delegate( object o, KeyboardKeyEventArgs k )
			{
				// The key is read from the event args now, so the queued task carries only the Key
				// value.
				Key key = k.Key;
				TaskMgr.AddTaskLUA(delegate { OnKeyChanged( key, false ); });
			};
			
			m_Keyboard.KeyDown += delegate( object o, KeyboardKeyEventArgs k )
			{
				Key key = k.Key;
				TaskMgr.AddTaskLUA(delegate { OnKeyChanged( key, true ); });
			};
		}

		[Script( "KeyState", "Is the key pressed?", new[]{"Key K","returns bool"} )]
		public static bool State( Key K ) {
			return m_Keyboard[K];
		}

		[Script( "HookKeys", "Hook Keyboard", new[]{"KeyDelegate","bool exclusive"} )]
		public static KeyDelegate HookKeys( KeyDelegate deleg, bool exclusive ) {
			// An exclusive hook replaces the previous one; the delegate is returned so a script
			// can later pass it to UnhookKeys.
			if ( exclusive ) KeyChangedExclusive = deleg;
			else m_KeyChanged += deleg;

			return deleg;
		}

		[Script( "UnhookKeys", "Unhook Keyboard", new[]{"KeyDelegate"} )]
		public static void UnhookKeys( KeyDelegate deleg ) {
			// The exclusive slot is cleared only for the same delegate; any other is removed from
			// the subscriber list.
			if ( KeyChangedExclusive == deleg )
				KeyChangedExclusive = null;
			else
				m_KeyChanged -= deleg;
		}

		static char Convert( Key k ) {
			char c = ToChar( k );

			// AltGr means right Alt plus left Control and is applied before shift, so '7' gives
			// '{', which shift leaves unchanged. Modifiers are read when the queued task runs.
			if ( State( Key.AltRight ) && State( Key.ControlLeft ) )
				c = ToAltGr( c );

			if ( State( Key.ShiftLeft ) || State( Key.ShiftRight ) )
				c = ToUpper( c );

			return c;
		}

		static char ToChar( Key k ) {
			// Relies on contiguous Key values: Key.C is two past Key.A and gives 'c'.
			if ( k >= Key.A && k <= Key.Z )
				return (char)( k - Key.A + 'a' );

			if ( k >= Key.Number0 && k <= Key.Number9 )
				return (char)( k - Key.Number0 + '0' );

			switch ( k ) {
				case Key.Space:
					return ' ';

				case Key.Plus:
					return '+';

				case Key.Minus:
					return '-';

				case Key.Period:
					return '.';

				case Key.Comma:
					return ',';

				case Key.Slash:
					return '/';

				case Key.BackSlash:
					return '\\';

				case Key.Tab:
					return '\t';

				case Key.BracketLeft:
					return 'ß';

				case Key.BracketRight:
					return ')';

				case Key.BackSpace:
					return '\b';

				case Key.Semicolon:
					return ';';
			}

			return '\0';
		}

		static char ToUpper( char c ) {
			switch ( c ) {
				case '1':
					return '!';
				case '2':
					return '"';
				case '3':
					return '§';
				case '4':
					return '$';
				case '5':
					return '%';
				case '6':
					return '&';
				case '7':
					return '/';
				case '8':
					return '(';
				case '9':
					return ')';
				case '0':
					return '=';
				case 'ß':
					return '?';
				case '+':
					return '*';
				case '#':
					return '\'';
				case '-':
					return '_';
				case '.':
					return ':';
				case ',':
					return ';';
				case '<':
					return '>';
				case '´':
					return '`';
				case '^':
					return '°';
			}

			// Other characters fall back to Char.ToUpper, so 'a' gives 'A'.
			return Char.ToUpper( c );
		}
		static char ToAltGr( char c ) {
			switch ( c ) {
				case 'q':
					return '@';
				case 'e':
					return '€';
				case '2':
					return '²';
				case '3':
					return '³';
				case '7':
					return '{';
				case '8':
					return '[';
				case '9':
					return ']';
				case '0':
					return '\\';
				case '<':
					return '|';
			}

			return c;
		}

		static void OnKeyChanged( Key k, bool pressed ) {
			char c = Convert( k );

			if ( KeyChangedExclusive != null ) KeyChangedExclusive( k, c.ToString(), pressed );
			else if ( m_KeyChanged != null ) m_KeyChanged( k, c.ToString(), pressed );
		}
		#endregion

		#region Mouse
		static OpenTK.Input.MouseDevice m_Mouse;
		public static MouseDevice Mouse {
			get {
				return m_Mouse;
			}
		}
		#endregion
	}
}
