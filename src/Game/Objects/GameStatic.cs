/*
 * Holds a placed object's flags, model, position, rotation and scale. It recomputes the bounding
 * volume from the model's box whenever any of these changes. When Position is set, it applies the
 * flags: OnGround snaps Z to the interpolated terrain height, and AboveWater raises Z to at least
 * the water level. Render draws a given model with the object's translation, rotation and scale.
 * Lua scripts can create these objects.
 */
using System;
using OpenTK.Graphics.OpenGL;
using OpenTK;
using SollaLin.Scripting;
using SollaLin.Graphics.QuadTree;
namespace SollaLin.Game.Objects
{
	[Serializable]
	public class GameStatic : IEquatable<GameStatic>, Graphics.Geometry.IBoundable
	{
		private Graphics.Geometry.IBounding m_Bounding = null;
		private ObjectFlags m_Flags;
		private Graphics.Models.Model m_Model;
		private Vector3 m_Position;
		private float m_Rotation;
		private float m_Scale;

		public bool InWorld { get; set; }
		public QTreeBranch<GameStatic>[] Branches { get; set; }

		public GameStatic(ObjectFlags flags)
		{
			m_Flags = flags;
			m_Scale = 1.0f;
		}

		public ObjectFlags Flags {
			get{ return m_Flags; }
			set{
				m_Flags = value;
				// Assigning Position again reapplies the ground and water clamps under the new
				// flags.
				Position = Position;
			}
		}

		public virtual Vector3 Position {
			get{ return m_Position; }
			set{
				m_Position = value;
				if( (m_Flags & ObjectFlags.OnGround) != 0 )
					m_Position.Z = Mgr.World.GetHeightInterpolated(value.X, value.Y);
				if( (m_Flags & ObjectFlags.AboveWater) != 0 && m_Position.Z < Mgr.World.WaterLevel )
					m_Position.Z = Mgr.World.WaterLevel;
				UpdateBounding();
			}
		}

		public virtual float Scale {
			get{ return m_Scale; }
			set{
				m_Scale = value;
				UpdateBounding();
			}
		}

		public virtual float Rotation {
			get{ return m_Rotation; }
			set{
				m_Rotation = value;
				UpdateBounding();
			}
		}

		public virtual Graphics.Models.Model Model {
			get{ return m_Model; }
			set{
				m_Model = value;
				UpdateBounding();
			}
		}

		public Graphics.Geometry.IBounding Bounding {
			get{ return m_Bounding; }
		}

		public bool Equals(GameStatic other)
		{
			// No == operator is declared, so equality is by reference.
			return other == this;
		}

		public virtual void Render(Graphics.Models.Model m)
		{
			GL.PushMatrix();
			GL.Translate(Position);
			// Rotation is stored in radians, but GL.Rotate takes degrees, so π/2 becomes 90.
			GL.Rotate(Rotation * 180 / (float)Math.PI, Vector3.UnitZ);
			GL.Scale(Scale, Scale, Scale);
			m.Render();
			GL.PopMatrix();
		}

		private void UpdateBounding()
		{
			// With no model, the previous bounding is kept, which is null until a model is set.
			if( Model != null )
			{
				m_Bounding = Model.BoundingBox
					.Scale(Scale)
					.Translate(Position);
			}
		}

		[ Script("static", "Creates a new static object", "ObjectFlags") ]
		private static Game.Objects.GameStatic LuaStatic(ObjectFlags flags)
		{
			return new Game.Objects.GameStatic(flags);
		}
	}
}
