/*
 * Keeps a set of billboard entries as parallel lists of position, scale, colour and spectral
 * class, and turns them into a vertex array of quads. Add, Remove and Clear keep treeList, scales,
 * colours and spectralClasses aligned by index, and keep numModels equal to their count. Build
 * makes six vertices per entry and caches the array, so it reflects the entries present at the
 * first call that finds any. Spread sets a random rotation matrix, and getAlph derives an alpha
 * value from the stored alpha.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Predestination
{
	public class GalaxyBillboardHandler_FleetCombat
	{
		/// <summary>
		/// colours, scales, treeList and spectralClasses are parallel: entry i is described by
		/// element i of each.
		/// </summary>
		public List<Color> colours;

		public List<float> scales;

		public List<Vector3> treeList;

		public List<int> spectralClasses;

		public VertexBuffer foliageVertexBuffer;

		public VertexDeclaration foliageVertexDeclaration;

		/// <summary>
		/// Entry count: Add increments it, Remove decrements it and Clear resets it, and the
		/// by-value Remove scans only this many entries.
		/// </summary>
		public int numModels;

		[NonSerialized]
		public Texture2D billboard;

		public bool faceCamera;

		public bool reddust;

		public bool subtractive;

		public bool premultiplied;

		public Random rand;

		public Matrix randrot;

		public float alpha;

		/// <summary>
		/// One flag per added entry, set to true by every Add overload.
		/// </summary>
		public List<bool> inside;

		[NonSerialized]
		private VertexBillboard[] verticesList;
		/// <summary>
		/// billboard and the shared Random are handed to NebulaRenderer_FleetCombat.Init, so both
		/// draw from the same Random instance.
		/// </summary>
		public GalaxyBillboardHandler_FleetCombat(ref Texture2D billboardIn,float alphaIn, Random randIn)
		{
			this.billboard = billboardIn;
			this.numModels = 0;
			this.colours = new List<Color>();
			this.scales = new List<float>();
			this.spectralClasses = new List<int>();
			this.treeList = new List<Vector3>();
			this.alpha = alphaIn;
			this.rand = randIn;
			this.randrot = Matrix.Identity;
			this.inside = new List<bool>();
			NebulaRenderer_FleetCombat.Init(ref this.billboard, 0.25f, this.rand);
		}

		public void Spread(float spread)
		{
			// Each axis angle is (r·spread − spread/2)·π with r in [0,1); for spread 1 the angles
			// fall in [−π/2, π/2). The three rotations are multiplied in the order X, Y, Z.
			this.randrot = Matrix.CreateRotationX((float)((this.rand.NextDouble() * (double)spread - (double)(spread / 2f)) * 3.1415926535897931)) * Matrix.CreateRotationY((float)((this.rand.NextDouble() * (double)spread - (double)(spread / 2f)) * 3.1415926535897931)) * Matrix.CreateRotationZ((float)((this.rand.NextDouble() * (double)spread - (double)(spread / 2f)) * 3.1415926535897931));
		}

		public void Clear()
		{
			this.treeList.Clear();
			this.scales.Clear();
			this.colours.Clear();
			this.spectralClasses.Clear();
			this.numModels = 0;
		}

		/// <summary>
		/// An index outside 0..numModels−1 makes RemoveAt throw ArgumentOutOfRangeException before
		/// numModels changes.
		/// </summary>
		public void Remove(int removeat)
		{
			this.treeList.RemoveAt(removeat);
			this.scales.RemoveAt(removeat);
			this.colours.RemoveAt(removeat);
			this.spectralClasses.RemoveAt(removeat);
			this.numModels--;
		}

		/// <summary>
		/// Matches on exact position only; the other arguments are not compared. If several entries
		/// share the position, the last one is removed, because the loop keeps overwriting index.
		/// -99 marks no match, giving false.
		/// </summary>
		public bool Remove(Vector3 positionIn, int spectral, Color colourIn, float scaleIn)
		{
			int index = -99;
			for (int i = 0; i < this.numModels; i++)
			{
				if (positionIn == this.treeList[i])
				{
					index = i;
				}
			}
			if (index == -99)
			{
				return false;
			}
			this.treeList.RemoveAt(index);
			this.scales.RemoveAt(index);
			this.colours.RemoveAt(index);
			this.spectralClasses.RemoveAt(index);
			this.numModels--;
			return true;
		}

		public void Add(Vector3 positionIn, int spectral, Color colourIn, float scaleIn)
		{
			this.treeList.Add(positionIn);
			this.scales.Add(scaleIn);
			this.colours.Add(colourIn);
			this.spectralClasses.Add(spectral);
			this.inside.Add(true);
			this.numModels++;
		}

		public void Add(Vector3 positionIn, Color colourIn, float scaleIn)
		{
			this.treeList.Add(positionIn);
			this.scales.Add(scaleIn);
			this.colours.Add(colourIn);
			// Entries added without a spectral class get class 0.
			this.spectralClasses.Add(0);
			this.inside.Add(true);
			this.numModels++;
		}

		public void Add(Vector3 positionIn, Color colourIn, float scaleIn, float alphaIn)
		{
			this.treeList.Add(positionIn);
			this.scales.Add(scaleIn);
			this.colours.Add(colourIn);
			this.spectralClasses.Add(0);
			this.inside.Add(true);
			this.numModels++;
		}

		public void BuildSmall(bool makeWhite, float scaleFactor)
		{
			for (int i = 0; i < this.scales.Count; i++)
			{
				this.scales[i] *= scaleFactor;
			}
			this.Build(makeWhite);
		}

		/// <summary>
		/// When there are no entries, null is returned and not cached, so a call after a later Add
		/// can still build.
		/// </summary>
		public VertexBillboard[] Build(bool makeWhite)
		{
			if (this.verticesList != null)
			{
				return this.verticesList;
			}
			Vector4 vector = Vector4.One;
			// The fixed seed gives the same randomTerm sequence on every build, so entry i always
			// gets the same value.
			Random random = new Random(12398);
			if (this.treeList.Count <= 0)
			{
				return null;
			}
			VertexBillboard[] vertices = new VertexBillboard[this.treeList.Count * 6];
			int v = 0;
			for (int i = 0; i < this.treeList.Count; i++)
			{
				float randomTerm = (float)random.NextDouble();
				// A double just below 1 can round to 1f when cast, so it is pulled back to 0.99 to
				// stay below 1.
				if (randomTerm == 1f)
				{
					randomTerm = 0.99f;
				}
				if (makeWhite)
				{
					vector = new Vector4(1f, 1f, 1f, 1f);
				}
				else
				{
					vector = this.colours[i].ToVector4();
				}
				// Six vertices per entry form two triangles, (0,0)-(1,0)-(1,1) and
				// (0,0)-(1,1)-(0,1), covering a unit quad; entry i occupies vertices 6i to 6i+5,
				// so 3 entries give 18 vertices, each carrying index i.
				vertices[v++] = new VertexBillboard(this.treeList[i], vector, this.scales[i], randomTerm, i, new Vector2(0f, 0f));
				vertices[v++] = new VertexBillboard(this.treeList[i], vector, this.scales[i], randomTerm, i, new Vector2(1f, 0f));
				vertices[v++] = new VertexBillboard(this.treeList[i], vector, this.scales[i], randomTerm, i, new Vector2(1f, 1f));
				vertices[v++] = new VertexBillboard(this.treeList[i], vector, this.scales[i], randomTerm, i, new Vector2(0f, 0f));
				vertices[v++] = new VertexBillboard(this.treeList[i], vector, this.scales[i], randomTerm, i, new Vector2(1f, 1f));
				vertices[v++] = new VertexBillboard(this.treeList[i], vector, this.scales[i], randomTerm, i, new Vector2(0f, 1f));
			}
			this.verticesList = vertices;
			return vertices;
		}

		public VertexBillboard[] Build(bool makeWhite, double bobo, int split, bool jumpy)
		{
			if (this.verticesList != null)
			{
				return this.verticesList;
			}
			Vector4 vector = Vector4.One;
			Random random = new Random(12398);
			if (this.treeList.Count <= 0)
			{
				return null;
			}
			VertexBillboard[] vertices = new VertexBillboard[this.treeList.Count * 6];
			int v = 0;
			float splitTerm = 0f;

			for (int i = 0; i < this.treeList.Count; i++)
			{
				// split must be nonzero, or the modulo throws DivideByZeroException.
				if (i % split == 0)
				{
					splitTerm = 1f;
					if (splitTerm > 0.99f)
					{
						splitTerm = 0.99f;
					}
				}
				float randomTerm = (float)random.NextDouble();
				// Caps randomTerm at 0.99, so 0.995 becomes 0.99.
				if (randomTerm > 0.99f)
				{
					randomTerm = 0.99f;
				}
				// With jumpy, makeWhite gives a dim grey of 0.25 with full alpha instead of white;
				// otherwise the entry colour is used.
				if (jumpy)
				{
					if (makeWhite)
					{
						vector = new Vector4(0.25f, 0.25f, 0.25f, 1f);
					}
					else
					{
						vector = this.colours[i].ToVector4();
					}
				}
				else if (makeWhite)
				{
					vector = new Vector4(1f, 1f, 1f, 1f);
				}
				else
				{
					vector = this.colours[i].ToVector4();
				}
				vertices[v++] = new VertexBillboard(this.treeList[i], vector, this.scales[i], randomTerm, i, new Vector2(0f, 0f));
				vertices[v++] = new VertexBillboard(this.treeList[i], vector, this.scales[i], randomTerm, i, new Vector2(1f, 0f));
				vertices[v++] = new VertexBillboard(this.treeList[i], vector, this.scales[i], randomTerm, i, new Vector2(1f, 1f));
				vertices[v++] = new VertexBillboard(this.treeList[i], vector, this.scales[i], randomTerm, i, new Vector2(0f, 0f));
				vertices[v++] = new VertexBillboard(this.treeList[i], vector, this.scales[i], randomTerm, i, new Vector2(1f, 1f));
				vertices[v++] = new VertexBillboard(this.treeList[i], vector, this.scales[i], randomTerm, i, new Vector2(0f, 1f));
			}
			this.verticesList = vertices;
			return vertices;
		}

		/// <summary>
		/// The result is alpha scaled by 100 and capped at 1, for example alpha 0.005 gives 0.5
		/// when white, and 0.995 otherwise since factor is 0.99.
		/// </summary>
		public float getAlph(bool makeWhite, int j, double bobo, int split)
		{
			Random random = new Random(12398);
			float factor = 1f;
			float randomTerm = (float)random.NextDouble();
			if (factor > 0.99f)
			{
				factor = 0.99f;
			}
			if (randomTerm > 0.99f)
			{
				randomTerm = 0.99f;
			}
			// White uses alpha alone; otherwise alpha·(1 + factor), that is alpha·1.99, is scaled
			// before capping.
			if (makeWhite)
			{
				return Math.Min(this.alpha * 100f, 1f);
			}
			return Math.Min((this.alpha + this.alpha * factor) * 100f, 1f);
		}
	}
}
