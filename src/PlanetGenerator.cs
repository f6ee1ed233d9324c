using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    /// <summary>
    /// Generates a planet's height and environment maps when no cached planet is used. Heights
    /// are value noise from the planet's seed, shifted by its original type's water level;
    /// desert and ice factors come from latitude, planet type and noise. The modString stamps
    /// (colonies, craters, mountains, terraforming) are applied on top. Hexes sample the maps at
    /// their centres; the images sample them per pixel when the planet screen draws.
    /// </summary>
    public static class PlanetGenerator
    {
        [Serializable]
        public class ContinentFileData
        {
        }

        public static Planet lastPlanetGenerated;
        public static Texture2D imageHeight;
        public static Texture2D imageEnv;

        // Images cover the whole world (9830400 by 4915200 units); modString pixel
        // coordinates are given on a 2048 by 2048 image.
        const int Size = 1024;
        const float WorldX = 9830400f, WorldZ = 4915200f;

        // Indexed by EnvironmentType: sea level in noise units (about 45% water on Terran, 90% on
        // Ocean), then desert and ice biases.
        static readonly float[] SeaShift = { -0.03f, -0.02f, 0.17f, -0.11f, 0f, 0.02f, -0.09f, -0.05f, 0f, 0f, 0.04f, 0f, 0f };
        static readonly float[] DesertBias = { -0.3f, -0.2f, -0.3f, -0.6f, 0.8f, -0.4f, 0.4f, -0.4f, 0f, -0.1f, 0f, 0f, 0f };
        static readonly float[] IceBias = { -0.2f, 0f, 0f, 0.9f, -0.6f, -0.3f, -0.5f, 0.45f, 0f, -0.1f, 0f, 0f, 0f };

        public static void Initialise()
        {
            imageHeight = new Texture2D(Shared.Device, Size, Size);
            imageEnv = new Texture2D(Shared.Device, Size, Size);
        }

        /// <summary>
        /// Builds the planet's hex map (heights, desert and ice factors, terraformed types) and
        /// environments, and makes it the planet the images are drawn from. No caller passes
        /// continent or mountain data; the shapes come from the seed.
        /// </summary>
        public static void SetPlanet(Planet planet, List<ContinentFileData> continentData, List<ContinentFileData> mountainData)
        {
            int count = planet.numGridsx * planet.numGridsy;
            if (planet.map == null || planet.map.Length != count)
            {
                planet.map = new MapHex[count];
                for (int i = 0; i < count; i++)
                    planet.map[i] = new MapHex();
            }
            planet.mountainHeight = new Random(planet.seed).Next(3000, 7000);

            var mods = Mods(planet);
            for (int i = 0; i < count; i++)
            {
                Vector3 c = planet.mapHex[i].center;
                Sample(planet, mods, c.X / WorldX, c.Z / WorldZ, true, out planet.map[i].heightOfTerrainUnderCenter,
                    out planet.map[i].desertFactor, out planet.map[i].iceFactor, out planet.map[i].terraformed);
            }
            lastPlanetGenerated = planet;
            if (PlanetScreen.instance != null)
                PlanetScreen.instance.imagesDirty = true;
            planet.UpdateMap(false);
        }

        /// <summary>
        /// Loads a grey height detail map and returns its normal map (xyz in rgb, height in alpha).
        /// </summary>
        public static Texture2D ProcessDetailMap(string path)
        {
            Texture2D source = Shared.Content.Load<Texture2D>(path);
            int w = source.Width, h = source.Height;
            Color[] heights = new Color[w * h], normals = new Color[w * h];
            source.GetData(heights);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    float dx = heights[y * w + (x + w - 1) % w].R - heights[y * w + (x + 1) % w].R;
                    float dy = heights[(y + h - 1) % h * w + x].R - heights[(y + 1) % h * w + x].R;
                    Vector3 n = Vector3.Normalize(new Vector3(dx / 64f, dy / 64f, 1f)) * 0.5f + new Vector3(0.5f);
                    normals[y * w + x] = new Color(n.X, n.Y, n.Z, heights[y * w + x].R / 255f);
                }
            Texture2D result = new Texture2D(Shared.Device, w, h);
            result.SetData(normals);
            return result;
        }

        /// <summary>
        /// Grey height of the last generated planet: 0 is the lowest ground, 255 one and a half
        /// mountain heights.
        /// </summary>
        public static void CreateHeightMapImage()
        {
            Render(imageHeight, false);
        }

        /// <summary>
        /// Red is the desert factor, green the ice factor, blue marks water of the last generated
        /// planet.
        /// </summary>
        public static void CreateEnvMapImage()
        {
            Render(imageEnv, true);
        }

        static void Render(Texture2D image, bool env)
        {
            Planet p = lastPlanetGenerated;
            if (p == null)
                return;
            var mods = Mods(p);
            Color[] data = new Color[Size * Size];
            Parallel.For(0, Size, y =>
            {
                for (int x = 0; x < Size; x++)
                {
                    Sample(p, mods, (x + 0.5f) / Size, (y + 0.5f) / Size, env, out float h, out float desert, out float ice,
                        out _);
                    int g = (int)MathHelper.Clamp(h / p.mountainHeight * 170f, 0, 255);
                    data[y * Size + x] = env ? new Color((int)desert, (int)ice, h < p.waterHeight ? 255 : 0) : new Color(g, g, g);
                }
            });
            image.SetData(data);
            if (env) p.environmentMap = image; else p.heightMap = image;
        }

        /// <summary>
        /// One modString line each: kind, centre (u, v in 0-1), radius in hexes, the height the
        /// earlier lines leave at the centre (a city keeps the ground it was placed on) and, for
        /// terraforming, the new type.
        /// </summary>
        static List<(string kind, float u, float v, float r, float h, Planet.EnvironmentType env)> Mods(Planet p)
        {
            var mods = new List<(string, float, float, float, float, Planet.EnvironmentType)>();
            if (p.modString == null)
                return mods;
            foreach (string line in p.modString.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] s = line.Split(',');
                if (s.Length < 4)
                    continue;
                // Terraform lines hold a square and a radius in hexes, the others image pixels.
                Planet.EnvironmentType env = Planet.EnvironmentType.INVALID;
                bool terraform = s[0].StartsWith("terraform-") && Enum.TryParse(s[0].Substring(10), out env);
                Vector3 c = terraform ? p.mapHex[int.Parse(s[2])].center
                    : new Vector3(int.Parse(s[2]) * WorldX, 0, int.Parse(s[3]) * WorldZ) / 2048f;
                float u = c.X / WorldX, v = c.Z / WorldZ, r = terraform ? float.Parse(s[3]) : s[0] == "crater" ? 1f : 1.5f;
                Sample(p, mods, u, v, false, out float h, out _, out _, out _);
                mods.Add((s[0], u, v, r, h, env));
            }
            return mods;
        }

        /// <summary>
        /// Ground under the original type's water level is squeezed towards 0, so a planet with
        /// no water has no sea.
        /// </summary>
        static float Height(Planet p, float u, float v)
        {
            float w = Planet.WaterHeight(p.environmentTypeOriginal);
            float h = w + (Fbm(p.seed, u, v, 6, 4) - 0.5f - SeaShift[(int)p.environmentTypeOriginal]) * 3f * p.mountainHeight;
            return h < w ? w * (float)Math.Exp((h - w) / (w + 1f)) : h;
        }

        static void Sample(Planet p, List<(string kind, float u, float v, float r, float h, Planet.EnvironmentType env)> mods,
            float u, float v, bool factors, out float h, out float desert, out float ice, out Planet.EnvironmentType terraform)
        {
            h = Height(p, u, v);
            desert = ice = 0;
            terraform = Planet.EnvironmentType.INVALID;
            foreach (var m in mods)
            {
                // Distance in hexes, wrapping east-west; the world is half as deep as it is wide.
                float du = Math.Abs(u - m.u);
                du = Math.Min(du, 1f - du) * p.numGridsx;
                float dv = (v - m.v) * p.numGridsx / 2f;
                float d = (float)Math.Sqrt(du * du + dv * dv) / m.r;
                if (d >= 1f)
                    continue;
                float f = (1f - d * d) * (1f - d * d);
                if (m.kind == "crater") h -= 0.7f * p.mountainHeight * f;
                else if (m.kind == "mountain") h += 0.35f * p.mountainHeight * f;
                else if (m.kind == "colony") h = MathHelper.Lerp(h, m.h, f);
                else if (m.env != Planet.EnvironmentType.INVALID)
                {
                    // Terraformed ground rises just above the water, or sinks under it for Ocean.
                    terraform = m.env;
                    float target = m.env == Planet.EnvironmentType.Ocean ? p.waterHeight * 0.5f : p.waterHeight + 0.25f * p.mountainHeight;
                    h = MathHelper.Lerp(h, target, 1f - d * d);
                }
            }
            h = Math.Max(h, 0);
            if (!factors)
                return;
            float lat = Math.Abs(v - 0.5f) * 2f;
            int t = (int)p.environmentType;
            desert = 255f * MathHelper.Clamp(0.4f - lat * 0.8f + DesertBias[t] + (Fbm(p.seed + 13, u, v, 3, 8) - 0.5f) * 0.8f, 0, 1);
            ice = 255f * MathHelper.Clamp(lat * lat * 1.6f - 0.6f + IceBias[t] + (Fbm(p.seed + 7, u, v, 3, 8) - 0.5f) * 0.8f, 0, 1);
            if (terraform != Planet.EnvironmentType.INVALID)
            {
                desert = terraform == Planet.EnvironmentType.Desert || terraform == Planet.EnvironmentType.Arid ? 255 : 0;
                ice = terraform == Planet.EnvironmentType.Ice || terraform == Planet.EnvironmentType.Tundra ? 255 : 0;
            }
        }

        /// <summary>
        /// Fractal value noise in 0-1, wrapping east-west; cells are square on the 2:1 world.
        /// </summary>
        static float Fbm(int seed, float u, float v, int octaves, int cells)
        {
            float sum = 0, amp = 1, total = 0;
            for (int o = 0; o < octaves; o++, cells *= 2, amp *= 0.5f)
            {
                float x = u * cells, y = v * cells / 2f;
                int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
                float fx = x - x0, fy = y - y0;
                fx *= fx * (3 - 2 * fx);
                fy *= fy * (3 - 2 * fy);
                sum += amp * MathHelper.Lerp(MathHelper.Lerp(Hash(seed + o, x0, y0, cells), Hash(seed + o, x0 + 1, y0, cells), fx),
                    MathHelper.Lerp(Hash(seed + o, x0, y0 + 1, cells), Hash(seed + o, x0 + 1, y0 + 1, cells), fx), fy);
                total += amp;
            }
            return sum / total;
        }

        static float Hash(int seed, int x, int y, int period)
        {
            uint h = (uint)(((x % period + period) % period) * 374761393 + y * 668265263 + seed * 1442695041);
            h = (h ^ (h >> 13)) * 1274126177;
            return ((h ^ (h >> 16)) & 0xFFFFFF) / 16777216f;
        }
    }
}
