// Stand-in for the Unity engine: camera projection, renderers and materials (colours kept, nothing
// drawn), particle systems that keep their particles, colliders with ray casts, and the aim
// constraint that turns the camera to its source.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Shader
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out int id))
            {
                id = Ids.Count + 1;
                Ids[name] = id;
            }
            return id;
        }
    }

    /// <summary>Keeps colours by property id; "_Color" is the main colour.</summary>
    public class Material : Object
    {
        private readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        private static readonly int MainColor = Shader.PropertyToID("_Color");

        public Material(Color color)
        {
            this.color = color;
        }

        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            foreach (var pair in source._colors)
            {
                _colors[pair.Key] = pair.Value;
            }
        }

        public Texture mainTexture { get; set; }

        public Color color
        {
            get => GetColor(MainColor);
            set => SetColor(MainColor, value);
        }

        /// <summary>
        /// True only for colours set on this material or copied into it, whereas Unity answers from
        /// the properties its shader declares.
        /// </summary>
        public bool HasProperty(string name) => _colors.ContainsKey(Shader.PropertyToID(name));
        public Color GetColor(int id) => _colors.TryGetValue(id, out Color c) ? c : Color.white;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void SetColor(int id, Color color) => _colors[id] = color;
        public void SetColor(string name, Color color) => SetColor(Shader.PropertyToID(name), color);

        internal override Object CloneAsset() => new Material(this);
    }

    /// <summary>material is this renderer's own copy of the shared material, made on first use.</summary>
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        [NonSerialized] private Material _material;

        public Material material
        {
            get
            {
                // The copy stays private here and sharedMaterial keeps returning the original,
                // whereas Unity makes the renderer use the copy as its shared material from then
                // on.
                if (_material == null && sharedMaterial != null)
                {
                    _material = new Material(sharedMaterial);
                }
                return _material;
            }
            set => _material = value;
        }

        /// <summary>
        /// At most one slot, whereas Unity returns an entry for each material slot of the renderer.
        /// </summary>
        public Material[] materials => material == null ? new Material[0] : new[] { material };
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
        public float minParticleSize;
    }

    public class ParticleSystem : Component
    {
        private Particle[] _particles = new Particle[0];

        public struct Particle
        {
            public Vector3 position;
            public Vector3 startSize3D;
            public uint randomSeed;
        }

        public int particleCount => _particles.Length;

        public void SetParticles(Particle[] particles) => SetParticles(particles, particles.Length);

        public void SetParticles(Particle[] particles, int size) => _particles = particles.Take(size).ToArray();

        public int GetParticles(Particle[] particles, int size)
        {
            int n = Math.Min(Math.Min(size, particles.Length), _particles.Length);
            Array.Copy(_particles, particles, n);
            return n;
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public Vector3 center;

        /// <summary>Distance along the ray to this collider, or null when missed.</summary>
        internal abstract float? Intersect(Ray ray);
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override float? Intersect(Ray ray)
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            Vector3 oc = ray.origin - transform.TransformPoint(center);
            float b = Vector3.Dot(oc, ray.direction);
            float c = oc.sqrMagnitude - r * r;
            float disc = b * b - c;
            if (disc < 0)
            {
                return null;
            }
            float t = -b - (float) Math.Sqrt(disc);
            if (t < 0)
            {
                // A ray starting inside the sphere hits at its exit point here, whereas Unity's
                // raycasts skip a collider that contains the ray's origin.
                t = -b + (float) Math.Sqrt(disc);
            }
            return t >= 0 ? t : (float?) null;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal override float? Intersect(Ray ray)
        {
            // Slab test in the box's local space
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 far = transform.InverseTransformPoint(ray.origin + ray.direction) - center;
            Vector3 d = far - o;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { size.x / 2, size.y / 2, size.z / 2 };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-12)
                {
                    if (Math.Abs(os[i]) > hs[i])
                    {
                        return null;
                    }
                    continue;
                }
                float t1 = (-hs[i] - os[i]) / ds[i], t2 = (hs[i] - os[i]) / ds[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
            }
            if (tMax < Math.Max(tMin, 0))
            {
                return null;
            }
            // An origin inside the box hits at distance 0, unlike Unity, which skips colliders the
            // ray starts in.
            return Math.Max(tMin, 0);
        }
    }

    public static class Physics
    {
        public static bool queriesHitBackfaces { get; set; }

        /// <summary>Hits the nearest active collider along the ray.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = default;
            float best = float.MaxValue;
            foreach (Collider c in PlayerLoop.components.OfType<Collider>())
            {
                if (c.enabled && !c.destroyed && c.gameObject.activeInHierarchy && c.Intersect(ray) is float t && t < best)
                {
                    best = t;
                    hit = new RaycastHit { collider = c, distance = t, point = ray.GetPoint(t) };
                }
            }
            return hit.collider != null;
        }
    }

    /// <summary>A perspective camera looking along its transform's +z; fieldOfView is vertical.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000;
        public int cullingMask = -1;

        /// <summary>
        /// First camera not destroyed, with no check of tag or enabled state, whereas Unity returns
        /// the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => PlayerLoop.components.OfType<Camera>().FirstOrDefault(c => !c.destroyed);

        private float FocalLength => Screen.height / 2f / (float) Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float f = FocalLength;
            return new Vector3(Screen.width / 2f + local.x / local.z * f, Screen.height / 2f + local.y / local.z * f, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float f = FocalLength;
            var local = new Vector3((position.x - Screen.width / 2f) / f, (position.y - Screen.height / 2f) / f, 1);
            // Starts at the camera's position, whereas Unity starts the ray on the near clip
            // plane.
            return new Ray(transform.position, transform.rotation * local);
        }
    }
}

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform;
        public float weight;
    }

    /// <summary>Turns its object's +z towards the first source every frame, with worldUpVector as up.</summary>
    public class AimConstraint : Behaviour
    {
        public Vector3 worldUpVector = Vector3.up;
        public bool constraintActive = true;
        public List<ConstraintSource> sources = new List<ConstraintSource>();

        public int AddSource(ConstraintSource source)
        {
            sources.Add(source);
            return sources.Count - 1;
        }

        public ConstraintSource GetSource(int index) => sources[index];

        internal void ApplyConstraint()
        {
            // Only the first source counts and its weight is ignored, whereas Unity blends all
            // sources by weight.
            if (constraintActive && sources.Count > 0 && sources[0].sourceTransform != null)
            {
                Vector3 aim = sources[0].sourceTransform.position - transform.position;
                transform.rotation = Quaternion.LookRotation(aim, worldUpVector);
            }
        }
    }
}
