// Engine stand-in: ParticleSystem. The modules keep their values; the system simulates in simulated time what is cheap to see: playing and its duration, emission by rate, bursts and Emit, each particle's lifetime, position and velocity (start speed from the shape, velocity and force over lifetime). Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[RequireComponent(typeof(ParticleSystemRenderer))]
	public sealed class ParticleSystem : Component
	{
		static readonly List<ParticleSystem> live = new List<ParticleSystem>();
		static ParticleSystem()
		{
			EngineLoop.EndOfFramePhase += () => { foreach (var ps in live.ToArray()) if (ps.gameObject != null && ps.gameObject.activeInHierarchy) ps.Step(Time.deltaTime); };
			EngineLoop.OnReset += live.Clear;
		}

		// Main module.
		internal float duration = 5;
		internal bool looping = true, playOnAwake = true;
		internal MinMaxCurve startLifetime = 5, startSpeed = 5, startSize = 1, startRotation = 0;
		internal int maxParticles = 1000;
		/// <summary>
		/// World moves each new particle's position into world space at birth; Custom is handled as
		/// Local here, while Unity places Custom-space particles relative to the
		/// customSimulationSpace transform.
		/// </summary>
		internal ParticleSystemSimulationSpace simulationSpace;
		/// <summary>
		/// Never read here, so the transform's scale leaves particles unchanged, while Unity's
		/// Local mode scales them by the system's own local scale.
		/// </summary>
		internal ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
		// Emission.
		internal bool emissionEnabled = true;
		internal MinMaxCurve rateOverTime = 10;
		internal Burst[] bursts = new Burst[0];
		// Shape.
		internal ParticleSystemShapeType shapeType = ParticleSystemShapeType.Sphere;
		internal float radius = 1, randomDirectionAmount;
		internal Vector3 shapeScale = Vector3.one;
		// Over-lifetime modules.
		internal bool rotationEnabled, rotationSeparateAxes, colorEnabled, velocityEnabled, forceEnabled, sizeEnabled;
		internal MinMaxCurve rotationZ = 0.7853982f, velocityX, velocityY, velocityZ, forceX, forceY, forceZ, size = 1;
		internal MinMaxGradient color = new MinMaxGradient(Color.white);
		/// <summary>
		/// Both spaces are stored but unused: velocity and force curves are added without
		/// conversion, while Unity converts them from the chosen space.
		/// </summary>
		internal ParticleSystemSimulationSpace velocitySpace, forceSpace;

		[NonSerialized] readonly List<Particle> particles = new List<Particle>();
		[NonSerialized] readonly System.Random random = new System.Random(0);
		[NonSerialized] bool playing, emitting, paused, awakePending;
		[NonSerialized] float time, emitted;

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public ShapeModule shape { get { return new ShapeModule(this); } }
		public RotationOverLifetimeModule rotationOverLifetime { get { return new RotationOverLifetimeModule(this); } }
		public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }
		public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }
		public ForceOverLifetimeModule forceOverLifetime { get { return new ForceOverLifetimeModule(this); } }
		public SizeOverLifetimeModule sizeOverLifetime { get { return new SizeOverLifetimeModule(this); } }
		[Obsolete("Use main.loop")] public bool loop { get { return looping; } set { looping = value; } }

		// True from Play until Stop, or, without looping, until the duration is over and the last particle has died.
		public bool isPlaying { get { return playing && !paused; } }
		public int particleCount { get { return particles.Count; } }

		void Awake() { live.Add(this); }
		void OnEnable() { awakePending = true; }
		void OnDisable() { playing = emitting = paused = false; particles.Clear(); }
		void OnDestroy() { live.Remove(this); }

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			foreach (var ps in Family(withChildren))
			{
				if (ps.paused) { ps.paused = false; continue; }
				if (!ps.emitting) { ps.time = 0; ps.emitted = 0; }
				ps.playing = ps.emitting = true;
				ps.awakePending = false;
			}
		}
		public void Pause() { foreach (var ps in Family(true)) if (ps.playing) ps.paused = true; }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { foreach (var ps in Family(withChildren)) { ps.playing = ps.emitting = ps.paused = false; ps.awakePending = false; } }
		IEnumerable<ParticleSystem> Family(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }

		// Emits at once, whether the system plays or not.
		public void Emit(int count)
		{
			for (int i = 0; i < count && particles.Count < maxParticles; i++) particles.Add(NewParticle());
		}

		// Starts again, runs the given seconds at once and stays paused; Play resumes.
		public void Simulate(float t)
		{
			particles.Clear();
			playing = emitting = true; paused = false; time = 0; emitted = 0;
			for (float left = t; left > 0; left -= EngineLoop.FrameTime) Step(Mathf.Min(left, EngineLoop.FrameTime));
			paused = true;
		}

		public int GetParticles(Particle[] buffer)
		{
			int n = Math.Min(buffer.Length, particles.Count);
			particles.CopyTo(0, buffer, 0, n);
			return n;
		}
		public void SetParticles(Particle[] buffer, int size)
		{
			particles.Clear();
			for (int i = 0; i < size && i < buffer.Length; i++) if (buffer[i].remainingLifetime > 0) particles.Add(buffer[i]);
		}

		void Step(float dt)
		{
			if (awakePending) { awakePending = false; if (playOnAwake && !playing) Play(false); }
			if (paused || dt <= 0) return;
			if (emitting)
			{
				float from = time;
				time += dt;
				if (emissionEnabled)
				{
					emitted += rateOverTime.Evaluate(time / duration, (float)random.NextDouble()) * dt;
					int n = (int)emitted;
					emitted -= n;
					foreach (var b in bursts) if (b.time >= from && b.time < time) n += b.count;
					if (looping && time >= duration) foreach (var b in bursts) if (b.time < time - duration) n += b.count;
					Emit(n);
				}
				if (time >= duration)
				{
					if (looping) time -= duration;
					else emitting = false;
				}
			}
			// Rotation, color and size over lifetime change no particle here, while Unity applies
			// them as particles age; only position and velocity move.
			for (int i = particles.Count - 1; i >= 0; i--)
			{
				var p = particles[i];
				p.remainingLifetime -= dt;
				if (p.remainingLifetime <= 0) { particles.RemoveAt(i); continue; }
				float age = 1 - p.remainingLifetime / Mathf.Max(p.startLifetime, 1e-5f);
				// Two-constant velocity and force curves take their middle value here, where Unity
				// picks a random value between the constants for each particle.
				if (forceEnabled) p.velocity += new Vector3(forceX.Evaluate(age, 0.5f), forceY.Evaluate(age, 0.5f), forceZ.Evaluate(age, 0.5f)) * dt;
				var extra = velocityEnabled ? new Vector3(velocityX.Evaluate(age, 0.5f), velocityY.Evaluate(age, 0.5f), velocityZ.Evaluate(age, 0.5f)) : Vector3.zero;
				p.position += (p.velocity + extra) * dt;
				particles[i] = p;
			}
			if (playing && !emitting && particles.Count == 0) playing = false;
		}

		Particle NewParticle()
		{
			float r = (float)random.NextDouble();
			var dir = new Vector3((float)random.NextDouble() * 2 - 1, (float)random.NextDouble() * 2 - 1, (float)random.NextDouble() * 2 - 1);
			dir = dir.sqrMagnitude > 1e-6f ? dir.normalized : Vector3.forward;
			Vector3 pos;
			if (shapeType == ParticleSystemShapeType.Box)
			{
				pos = new Vector3(((float)random.NextDouble() - 0.5f) * shapeScale.x, ((float)random.NextDouble() - 0.5f) * shapeScale.y, ((float)random.NextDouble() - 0.5f) * shapeScale.z);
				// Any randomDirectionAmount above zero makes the box direction fully random here,
				// while Unity blends toward a random direction by that amount.
				dir = randomDirectionAmount > 0 ? dir : Vector3.forward;
			}
			else pos = dir * radius * (shapeType == ParticleSystemShapeType.SphereShell ? 1 : (float)random.NextDouble());
			float life = startLifetime.Evaluate(time / duration, r);
			// In world space the start velocity is not turned by the transform's rotation here,
			// unlike Unity, where emission directions follow the system's rotation.
			var p = new Particle
			{
				position = simulationSpace == ParticleSystemSimulationSpace.World ? transform.TransformPoint(pos) : pos,
				velocity = dir * startSpeed.Evaluate(time / duration, r),
				startLifetime = life, remainingLifetime = life,
				rotation = startRotation.Evaluate(time / duration, r) * Mathf.Rad2Deg,
				startSize = startSize.Evaluate(time / duration, r),
				axisOfRotation = Vector3.forward
			};
			return p;
		}

		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float remainingLifetime { get; set; }
			public float startLifetime { get; set; }
			// Degrees.
			public float rotation { get; set; }
			public float startSize { get; set; }
			public Vector3 axisOfRotation { get; set; }
		}

		public struct Burst
		{
			public float time { get; set; }
			public short count { get; set; }
			public Burst(float time, short count) { this.time = time; this.count = count; }
		}

		public enum MinMaxCurveMode { Constant, Curve, TwoCurves, TwoConstants }

		[Serializable]
		public struct MinMaxCurve
		{
			public MinMaxCurveMode mode;
			public float constantMin, constantMax, curveMultiplier;
			public AnimationCurve curve;
			public MinMaxCurve(float constant) : this() { mode = MinMaxCurveMode.Constant; constantMin = constantMax = constant; }
			public MinMaxCurve(float min, float max) : this() { mode = MinMaxCurveMode.TwoConstants; constantMin = min; constantMax = max; }
			public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = MinMaxCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; }
			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
			// The value at the normalized time t, with lerp as the random pick between two constants.
			internal float Evaluate(float t, float lerp)
			{
				if (mode == MinMaxCurveMode.Curve) return curve == null ? 0 : curveMultiplier * curve.Evaluate(t);
				// TwoCurves mode has no curves here and falls back to constantMax, while Unity
				// picks between a lower and an upper curve.
				return mode == MinMaxCurveMode.TwoConstants ? Mathf.Lerp(constantMin, constantMax, lerp) : constantMax;
			}
		}

		[Serializable]
		public struct MinMaxGradient
		{
			public Gradient gradient;
			public Color color;
			public MinMaxGradient(Gradient gradient) { this.gradient = gradient; color = Color.white; }
			public MinMaxGradient(Color color) { gradient = null; this.color = color; }
		}

		public struct MainModule
		{
			readonly ParticleSystem ps;
			internal MainModule(ParticleSystem ps) { this.ps = ps; }
			public MinMaxCurve startLifetime { get { return ps.startLifetime; } set { ps.startLifetime = value; } }
			public MinMaxCurve startSpeed { get { return ps.startSpeed; } set { ps.startSpeed = value; } }
			public MinMaxCurve startSize { get { return ps.startSize; } set { ps.startSize = value; } }
			// Radians.
			public MinMaxCurve startRotation { get { return ps.startRotation; } set { ps.startRotation = value; } }
			public int maxParticles { get { return ps.maxParticles; } set { ps.maxParticles = Math.Max(0, value); } }
			public ParticleSystemSimulationSpace simulationSpace { get { return ps.simulationSpace; } set { ps.simulationSpace = value; } }
			public ParticleSystemScalingMode scalingMode { get { return ps.scalingMode; } set { ps.scalingMode = value; } }
			public bool playOnAwake { get { return ps.playOnAwake; } set { ps.playOnAwake = value; } }
			public bool loop { get { return ps.looping; } set { ps.looping = value; } }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem ps;
			internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
			public bool enabled { get { return ps.emissionEnabled; } set { ps.emissionEnabled = value; } }
			public MinMaxCurve rateOverTime { get { return ps.rateOverTime; } set { ps.rateOverTime = value; } }
			public int burstCount { get { return ps.bursts.Length; } }
			public int GetBursts(Burst[] target) { int n = Math.Min(target.Length, ps.bursts.Length); Array.Copy(ps.bursts, target, n); return n; }
			public void SetBursts(Burst[] source) { ps.bursts = (Burst[])source.Clone(); }
		}

		public struct ShapeModule
		{
			readonly ParticleSystem ps;
			internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
			public ParticleSystemShapeType shapeType { get { return ps.shapeType; } set { ps.shapeType = value; } }
			public float radius { get { return ps.radius; } set { ps.radius = value; } }
			public Vector3 scale { get { return ps.shapeScale; } set { ps.shapeScale = value; } }
			public float randomDirectionAmount { get { return ps.randomDirectionAmount; } set { ps.randomDirectionAmount = value; } }
		}

		public struct RotationOverLifetimeModule
		{
			readonly ParticleSystem ps;
			internal RotationOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
			public bool enabled { get { return ps.rotationEnabled; } set { ps.rotationEnabled = value; } }
			public bool separateAxes { get { return ps.rotationSeparateAxes; } set { ps.rotationSeparateAxes = value; } }
			public MinMaxCurve z { get { return ps.rotationZ; } set { ps.rotationZ = value; } }
		}

		public struct ColorOverLifetimeModule
		{
			readonly ParticleSystem ps;
			internal ColorOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
			public bool enabled { get { return ps.colorEnabled; } set { ps.colorEnabled = value; } }
			public MinMaxGradient color { get { return ps.color; } set { ps.color = value; } }
		}

		public struct VelocityOverLifetimeModule
		{
			readonly ParticleSystem ps;
			internal VelocityOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
			public bool enabled { get { return ps.velocityEnabled; } set { ps.velocityEnabled = value; } }
			public MinMaxCurve x { get { return ps.velocityX; } set { ps.velocityX = value; } }
			public MinMaxCurve y { get { return ps.velocityY; } set { ps.velocityY = value; } }
			public MinMaxCurve z { get { return ps.velocityZ; } set { ps.velocityZ = value; } }
			public ParticleSystemSimulationSpace space { get { return ps.velocitySpace; } set { ps.velocitySpace = value; } }
		}

		public struct ForceOverLifetimeModule
		{
			readonly ParticleSystem ps;
			internal ForceOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
			public bool enabled { get { return ps.forceEnabled; } set { ps.forceEnabled = value; } }
			public MinMaxCurve x { get { return ps.forceX; } set { ps.forceX = value; } }
			public MinMaxCurve y { get { return ps.forceY; } set { ps.forceY = value; } }
			public MinMaxCurve z { get { return ps.forceZ; } set { ps.forceZ = value; } }
			public ParticleSystemSimulationSpace space { get { return ps.forceSpace; } set { ps.forceSpace = value; } }
		}

		public struct SizeOverLifetimeModule
		{
			readonly ParticleSystem ps;
			internal SizeOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
			public bool enabled { get { return ps.sizeEnabled; } set { ps.sizeEnabled = value; } }
			public MinMaxCurve size { get { return ps.size; } set { ps.size = value; } }
		}
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
		public ParticleSystemRenderMode renderMode { get; set; }
		public Mesh mesh { get; set; }
	}

	public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }
	/// <summary>
	/// Only three shapes exist here, with Unity's numbers; Unity also has Cone, its default for a
	/// new system, which this stub replaces with Sphere.
	/// </summary>
	public enum ParticleSystemShapeType { Sphere = 0, SphereShell = 1, Box = 5 }
	public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
	public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }

	[Serializable]
	public class Gradient
	{
		public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
		public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
	}
	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}
	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}
}
