/*
 * Adds behaviour over time to a static object. Tick advances any animation by the elapsed time
 * times AnimationSpeed, then raises OnTick. Render refreshes the animated mesh before drawing.
 * Move steps the object along its facing and asks the world to relocate it. Lua scripts can create
 * these objects and hook tick handlers, with Walk as the default.
 */
using System;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using SollaLin.Scripting;
using SollaLin.Graphics.Models;
namespace SollaLin.Game.Objects
{
	public class GameDynamic : GameStatic
	{
		public delegate void TickDelegate(GameDynamic obj, double total, double tick);

		private AnimationController m_Animation = null;
		public event TickDelegate OnTick;

		private float m_AnimationSpeed;

		public GameDynamic(ObjectFlags flags) : base(flags)
		{
			AnimationSpeed = 1.0f;
		}

		public AnimationController Animation {
			get{ return m_Animation; }
		}

		public override Graphics.Models.Model Model {
			get{
				return base.Model;
			}
			set{
				base.Model = value;
				// A controller is kept only when the first animation has more than one frame, so a
				// single-frame model stays unanimated.
				if( value.Animations.Length > 0 && value.Animations[0].FrameCount > 1 )
					m_Animation = new AnimationController(value);
				else
					m_Animation = null;
			}
		}

		public float AnimationSpeed {
			get{ return m_AnimationSpeed; }
			set{ m_AnimationSpeed = value; }
		}

		public void Tick(double total, double tick)
		{
			if( Animation != null )
				Animation.Advance((float)tick * AnimationSpeed);
			if( OnTick != null )
				OnTick(this, total, tick);
		}

		public override void Render(Graphics.Models.Model m)
		{
			if( Animation != null )
				Animation.UpdateMesh();
			base.Render(m);
		}

		public void Move(float units)
		{
			try
			{
				// The rotation is about Z, giving (cos r, sin r, 0), so r = 0 moves along +X and r
				// = π/2 along +Y.
				Vector3 unit = Vector3.TransformVector(Vector3.UnitX, Matrix4.CreateRotationZ(Rotation));
				Position += unit * units;
				Mgr.World.RelocateObject(this);
			}
			catch (Exception e)
			{
				Core.Program.FatalException(e);
				throw;
			}
		}

		[ Script("dynamic", "Creates a dynamic object", "ObjectFlags") ]
		private static Game.Objects.GameDynamic LuaDynamic(ObjectFlags flags)
		{
			return new Game.Objects.GameDynamic(flags);
		}

		[ Script("hookTick", "Hook tick", "TickDelegate") ]
		private static void Hook(GameDynamic dyn, TickDelegate tick)
		{
			// Without a handler (nil from Lua) the object walks at random.
			if( tick == null )
				tick = new TickDelegate(Walk);
			dyn.OnTick += tick;
		}

		public static void Walk(GameDynamic dyn, double total, double tick)
		{
			dyn.Rotation += (float)Core.Utils.Random(-0.05, 0.05);
			// At a tick of 0.016, the object moves about 16.4 units.
			dyn.Move((float)(tick * 1024));
		}
	}
}
