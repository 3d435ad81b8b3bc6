/*
 * Drives a Unity ParticleSystem that draws every particle as a mesh, set up either from a
 * Hashtable of effect settings through the CreateMesh, CreateRenderer and GetShaderName overrides,
 * or by copying another ParticlesComponent. The system itself does not randomize lifetime or
 * rotation. It emits particles with an oversized lifetime, and UpdateParticles, run every
 * LateUpdate, spots those fresh particles and gives each a random lifetime, rotation and optional
 * outward impulse. In 3D scenes the same pass rotates the mesh vertices to the camera rotation and
 * aims each particle's rotation axis from the camera, while FixedUpdate adds random drift to
 * velocities. Play either runs the system continuously or fires timed "shots". Its timers are
 * Tweens targeted at this component, so Pause, UnPause and Stop also control any pending timers.
 */
namespace BookPlayer.Components
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary> Mesh based particle effect component </summary>
	public class ParticlesComponent : MeshComponent
	{
		private ParticleSystem particleSystem;
		/// <summary>
		/// Unrotated mesh vertices, captured the first time the camera rotation changes, and a
		/// reused buffer that receives the rotated copies before being written back to the mesh.
		/// </summary>
		private Vector3[] verticesOriginal, verticesTemporary;
		/// <summary>
		/// Particle buffer sized to main.maxParticles on the first UpdateParticles call;
		/// FixedUpdate reads and writes particles through the same array.
		/// </summary>
		private ParticleSystem.Particle[] particles;

		/// <summary>
		/// Filled by Initialize(Hashtable); Reset uses it to build the fallback material when no
		/// materials were supplied.
		/// </summary>
		private string shaderName;
		public float MaxLifeTime => maxLifeTime;
		
		private bool noMaterials = false;

		/// <summary>
		/// Half of the configured "drift" vector; each axis bounds a uniform random velocity change
		/// per second in FixedUpdate, and hasDrift is false for a zero vector so FixedUpdate does
		/// nothing.
		/// </summary>
		private Vector3 drift;
		private bool hasDrift;

		/// <summary>
		/// Ranges from "life_time" and "rotation"; UpdateParticles picks a random value inside each
		/// range for every fresh particle.
		/// </summary>
		private float minLifeTime, maxLifeTime;
		private float minRotation, maxRotation;
		/// <summary>
		/// prewarming is set by CreateRenderer when prewarm is configured, and by PrewarmIfNeeded;
		/// while true, UpdateParticles restores startLifetime to maxLifeTime + 10 after each pass.
		/// </summary>
		private bool prewarm, prewarming;

		/// <summary>
		/// True only while a continuous (non-shots) Play is running; Pause and UnPause touch the
		/// particle system only when it is set.
		/// </summary>
		private bool playing;

		/// <summary>
		/// In shots mode emission is off and Play emits shotsParticles particles by hand every
		/// shotsStep seconds, limited by shotsCount and the play time.
		/// </summary>
		private bool shots;
		private int shotsCount;
		private int shotsParticles;
		private float shotsStep;

		/// <summary>
		/// Point emitters use impulse as start speed; other shapes start still and get impulse
		/// added outward in UpdateParticles.
		/// </summary>
		private float impulse;
		private bool isPointShape;

		/// <summary>
		/// Camera rotation last applied to the vertices; the vertex rotation is redone only when
		/// the camera rotation differs from it.
		/// </summary>
		private Quaternion prevQuaternion;
		
		/// <summary> Play </summary>
		public void Play(float time, Action onComplete = null)
		{
			// Showing a hidden node also sets its opacity to 1 so the effect is visible.
			if (!node.Visible) 
			{
				node.Visible = true;
				node.Opacity = 1;
			}
			
			if (shots)
			{
				// Declared as null first so the lambda can schedule itself. Each call emits one
				// burst and continues while both active limits allow: time drops by shotsStep and
				// must stay above 0, and count drops by one and must stay above 0. Example: count
				// 3, time 0 gives three bursts, then onComplete one step later. With both 0, one
				// burst fires and onComplete follows.
				Action<int, float> shot = null;
				shot = (count, playtime) =>
				{
					particleSystem.Emit(shotsParticles);
					bool cont = playtime > 0 || count > 0;
					if (playtime > 0)
					{
						playtime -= shotsStep;
						cont = playtime > 0;
					}
					if (count > 0)
					{
						count--;
						cont = cont && (count > 0);
					}
					// Both timers target this component, so Pause, UnPause and Stop act on pending
					// shots and on the completion call.
					if (cont) Tween.Delay(shotsStep, ()=> shot(count, playtime)).Target(this).Start();
					else if(onComplete != null) Tween.Delay(shotsStep, onComplete).Target(this).Start();
				};
				shot(shotsCount, time);
			}
			else
			{
				// Prewarm runs before Play so a continuous effect starts already filled.
				playing = true;
				PrewarmIfNeeded();
				
				particleSystem.Play();
				// A time of 0 or less plays until Stop. Otherwise any earlier "complete" timer is
				// cancelled first, so a replay restarts the countdown instead of being cut short
				// by the old one.
				if (time > 0)
				{
					Tween.Stop(this, "complete");
					Tween.Delay(time, () =>
					{
						particleSystem.Stop();
						playing = false;
						if (onComplete != null) onComplete();
					}).RealTime.Target(this).Tags("complete").Start();
				}
			}
		}

		/// <summary> Prewarm if it is enabled </summary>
		public void PrewarmIfNeeded()
		{
			// Simulates maxLifeTime seconds at once with a midpoint start lifetime, then forces
			// UpdateParticles to re-randomize every existing particle. Example: life_time (1, 3)
			// gives startLifetime 2 and a 3-second simulation. Shots mode never prewarms.
			if (prewarm && !shots)
			{
				ParticleSystem.MainModule main = particleSystem.main;
				main.startLifetime = new ParticleSystem.MinMaxCurve(0.5f * (maxLifeTime + minLifeTime));
				particleSystem.Simulate(maxLifeTime);
				UpdateParticles(true);
				prewarming = true;
			}
		}

		/// <summary> Pause </summary>
		public void Pause()
		{
			// Pausing the Tweens also freezes pending shot timers and the completion timer.
			Tween.Pause(this);
			if (playing)
			{
				particleSystem.Pause();
			}
		}

		/// <summary> Unpause </summary>
		public void UnPause()
		{
			Tween.Unpause(this);

			if (playing)
			{
				particleSystem.Play();
			}
		}

		/// <summary> Stop </summary>
		public void Stop()
		{
			// Cancels every Tween targeted at this component, so a pending onComplete from Play
			// will not fire.
			Tween.Stop(this);
			particleSystem.Stop();
			playing = false;
		}
		
		/// <summary> Initialize </summary>
		public override void Initialize(Hashtable data)
		{

			// A null table becomes an empty one, so the calls below can read it.
			if (data == null)
			{
				data = new Hashtable();
			}

			base.Initialize(data);
			playing = false;
			// A table holding only "original" leaves shaderName and noMaterials untouched.
			if (data.Count == 1 && data.ContainsKey("original"))
			{
				return;
			}

			shaderName = GetShaderName(data);
			// Without a "materials" key, CreateMesh builds the built-in quad and Reset creates a
			// default material.
			noMaterials = !data.ContainsKey("materials");
		}

		public override void Initialize(MeshComponent mesh)
		{
			// Copies the full configuration of another ParticlesComponent, but only when that
			// source has a ParticleSystem.
			ParticlesComponent particlesComponent = (ParticlesComponent)mesh;
			if (particlesComponent != null)
			{
				noMaterials = particlesComponent.noMaterials;
				initialOpacity = particlesComponent.initialOpacity;
				defaultOpacity = particlesComponent.defaultOpacity;
				color = particlesComponent.color;
				sortingOrder = particlesComponent.sortingOrder;
				renderOrder = particlesComponent.renderOrder;
				ParticleSystem particleSystemOriginal = particlesComponent.GetComponent<ParticleSystem>();
				if (particleSystemOriginal != null)
				{
					ParticleSystemRenderer particleSystemRendererOriginal = particleSystemOriginal.GetComponent<ParticleSystemRenderer>();


					particleSystem = gameObject.GetComponent<ParticleSystem>();
					if (particleSystem == null)
					{
						particleSystem = gameObject.AddComponent<ParticleSystem>();
					}

					ParticleSystemRenderer particleSystemRenderer = particleSystem.GetComponent<ParticleSystemRenderer>();
					particleSystemRenderer.renderMode = ParticleSystemRenderMode.Mesh;
					particleSystemRenderer.sharedMaterials = particleSystemRendererOriginal.sharedMaterials;
					

					// A new Mesh receives copies of the source geometry, so the camera-driven
					// vertex rotation in UpdateParticles changes only this component's mesh.
					this.mesh = new Mesh();
					this.mesh.vertices      = particleSystemRendererOriginal.mesh.vertices;
					this.mesh.uv            = particleSystemRendererOriginal.mesh.uv;
					this.mesh.uv2           = particleSystemRendererOriginal.mesh.uv2;
					
					this.mesh.subMeshCount = particleSystemRendererOriginal.mesh.subMeshCount;
					// Triangles are copied per submesh to keep the source's submesh layout.
					for (int i = 0; i < this.mesh.subMeshCount; i++)
					{
						this.mesh.SetTriangles(particleSystemRendererOriginal.mesh.GetTriangles(i), i);
					}
					particleSystemRenderer.mesh = this.mesh;

					this.meshRenderer = particleSystemRenderer;
					prewarm = particlesComponent.prewarm;

					drift = particlesComponent.drift;
					hasDrift = particlesComponent.hasDrift;

					ParticleSystem.MainModule main = particleSystem.main;
					ParticleSystem.MainModule mainOriginal = particleSystemOriginal.main;
					
					ParticleSystem.ShapeModule shapeOriginal = particleSystemOriginal.shape;
					ParticleSystem.ShapeModule shape = particleSystem.shape;
					shape.shapeType = shapeOriginal.shapeType;
					shape.radius = shapeOriginal.radius;
					shape.scale = shapeOriginal.scale;
					shape.randomDirectionAmount = shapeOriginal.randomDirectionAmount;
					isPointShape = particlesComponent.isPointShape;
					impulse = particlesComponent.impulse;
					
					main.startSpeed = mainOriginal.startSpeed;
					main.maxParticles = mainOriginal.maxParticles;
					main.simulationSpace = mainOriginal.simulationSpace;
					main.scalingMode = mainOriginal.scalingMode;
					main.playOnAwake = mainOriginal.playOnAwake;

					ParticleSystem.EmissionModule emission = particleSystem.emission;
					ParticleSystem.EmissionModule emissionOriginal = particleSystemOriginal.emission;
					// A shots source copies only the emission enabled flag; a continuous source
					// copies its rate and bursts.
					shots = particlesComponent.shots;
					if (particlesComponent.shots)
					{
						emission.enabled = emissionOriginal.enabled;
					}
					else
					{
						emission.rateOverTime = emissionOriginal.rateOverTime;
						ParticleSystem.Burst[] bursts = new ParticleSystem.Burst[emissionOriginal.burstCount];
						emissionOriginal.GetBursts(bursts);
						emission.SetBursts(bursts);
						main.loop = mainOriginal.loop;
					}
					shotsCount = particlesComponent.shotsCount;
					shotsStep = particlesComponent.shotsStep;
					shotsParticles = particlesComponent.shotsParticles;
					
					main.maxParticles = mainOriginal.maxParticles;
					main.loop = mainOriginal.loop;
					this.prewarm = particlesComponent.prewarm;

					minLifeTime = particlesComponent.minLifeTime;
					maxLifeTime = particlesComponent.maxLifeTime;
					// The source's start lifetime is copied as is, including any oversized value
					// that marks fresh particles.
					main.startLifetime = mainOriginal.startLifetime;
					main.startRotation = mainOriginal.startRotation;
					minRotation = particlesComponent.minRotation;
					maxRotation = particlesComponent.maxRotation;

					ParticleSystem.RotationOverLifetimeModule rotationOverLifetime = particleSystem.rotationOverLifetime;
					ParticleSystem.RotationOverLifetimeModule rotationOverLifetimeOriginal = particleSystemOriginal.rotationOverLifetime;

					rotationOverLifetime.separateAxes = rotationOverLifetimeOriginal.separateAxes;
					rotationOverLifetime.z = rotationOverLifetimeOriginal.z;
					rotationOverLifetime.enabled = rotationOverLifetimeOriginal.enabled;

					ParticleSystem.ColorOverLifetimeModule colorOverLifetime = particleSystem.colorOverLifetime;
					ParticleSystem.ColorOverLifetimeModule colorOverLifetimeOriginal = particleSystemOriginal.colorOverLifetime;


					colorOverLifetime.color = colorOverLifetimeOriginal.color;
					colorOverLifetime.enabled = colorOverLifetimeOriginal.enabled;

					ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime = particleSystem.velocityOverLifetime;
					ParticleSystem.VelocityOverLifetimeModule velocityOverLifetimeOriginal = particleSystemOriginal.velocityOverLifetime;

					velocityOverLifetime.x = velocityOverLifetimeOriginal.x;
					velocityOverLifetime.y = velocityOverLifetimeOriginal.y;
					velocityOverLifetime.z = velocityOverLifetimeOriginal.z;
					velocityOverLifetime.space = velocityOverLifetimeOriginal.space;
					velocityOverLifetime.enabled = velocityOverLifetimeOriginal.enabled;
					
					ParticleSystem.ForceOverLifetimeModule forceOverLifetime = particleSystem.forceOverLifetime;
					ParticleSystem.ForceOverLifetimeModule forceOverLifetimeOriginal = particleSystemOriginal.forceOverLifetime;

					forceOverLifetime.x = forceOverLifetimeOriginal.x;
					forceOverLifetime.y = forceOverLifetimeOriginal.y;
					forceOverLifetime.z = forceOverLifetimeOriginal.z;
					forceOverLifetime.space = forceOverLifetimeOriginal.space;
					forceOverLifetime.enabled = forceOverLifetimeOriginal.enabled;

					ParticleSystem.SizeOverLifetimeModule sizeOverLifetime = particleSystem.sizeOverLifetime;
					ParticleSystem.SizeOverLifetimeModule sizeOverLifetimeOriginal = particleSystemOriginal.sizeOverLifetime;

					sizeOverLifetime.size = sizeOverLifetimeOriginal.size;
					sizeOverLifetime.enabled = sizeOverLifetimeOriginal.enabled;

					main.startSize = mainOriginal.startSize;
				}
			}
		}
		
		/// <summary> Create renderer </summary>
		protected override void CreateRenderer(Hashtable data)
		{

			// An empty table leaves particleSystem and every setting below unset.
			if (data.Count == 0)
			{
				return;
			}

			particleSystem = gameObject.GetComponent<ParticleSystem>();
			if (particleSystem == null)
			{
				particleSystem = gameObject.AddComponent<ParticleSystem>();
			}

			ParticleSystemRenderer particleSystemRenderer = particleSystem.GetComponent<ParticleSystemRenderer>();
			particleSystemRenderer.renderMode = ParticleSystemRenderMode.Mesh;
			
			// The renderer uses only one submesh; more are logged and cut down to one.
			if (mesh != null && mesh.subMeshCount > 1)
			{
				Debug.LogError("Invalid particle " + name + transform.parent.name + " " + transform.parent.parent.name);
				mesh.subMeshCount = 1;
			}
			particleSystemRenderer.mesh = mesh;

			if (materials != null)
			{
				particleSystemRenderer.sharedMaterials = materials;
			}

			this.meshRenderer = particleSystemRenderer;

			prewarm = data.Get<bool>("prewarm", false);
			drift = data.Get<Vector3>("drift", Vector3.zero) * 0.5f;
			hasDrift = drift.sqrMagnitude != 0;

			ParticleSystem.MainModule main = particleSystem.main;

			isPointShape = false;
			ParticleSystem.ShapeModule shape = particleSystem.shape;

			// "SphereZone" gives a sphere or shell with a radius and "CubeZone" a sized box. Any
			// other or missing type becomes a point emitter: a zero-radius sphere with fully
			// random directions, so particles leave the centre at the impulse speed.
			switch (data.Get<string>("emitter_type"))
			{
				case "SphereZone":
				if (data.Get<bool>("emit_from_shell", false))
				{
					shape.shapeType = ParticleSystemShapeType.SphereShell;
				}
				else
				{
					shape.shapeType = ParticleSystemShapeType.Sphere;
				}
				shape.radius = data.GetFloat("sphere_radius", 0);
				break;

				case "CubeZone":
				shape.shapeType = ParticleSystemShapeType.Box;
				shape.scale = data.Get<Vector3>("box_size", Vector3.zero);
				break;
				
				default:
				shape.shapeType = ParticleSystemShapeType.Sphere;
				shape.radius = 0;
				shape.randomDirectionAmount = 1;
				isPointShape = true;
				break;
			}

			impulse = data.GetFloat("impulse", 0);
			main.startSpeed = isPointShape ? data.GetFloat("impulse", 0) : 0f;
			// "count" caps live particles and defaults to 100.
			main.maxParticles = data.Get<int>("count", 100);
			main.simulationSpace = ParticleSystemSimulationSpace.World;
			main.scalingMode = ParticleSystemScalingMode.Shape;
			main.playOnAwake = false;

			Vector2 lifeTime = data.Get<Vector2>("life_time", Vector2.one);
			minLifeTime = lifeTime.x;
			maxLifeTime = lifeTime.y;
			// Without prewarm, particles start with 10 seconds more than maxLifeTime, so every new
			// particle exceeds maxLifeTime + 1 and UpdateParticles treats it as fresh. With
			// prewarm, PrewarmIfNeeded sets this value itself.
			main.startLifetime = maxLifeTime + (prewarm ? 0 : 10);
			prewarming = prewarm;
			
			ParticleSystem.EmissionModule emission = particleSystem.emission;
			shots = data.Get<bool>("shots");

			if (shots)
			{
				// Example: rate 2.5 gives 3 shots, and life_time (1, 3) gives a step of 2.5
				// seconds. Each shot emits "count" particles, and the cap is doubled so two
				// overlapping shots fit.
				shotsCount = (int)Mathf.Ceil(data.GetFloat("rate", 1f));
				shotsStep = (maxLifeTime - minLifeTime) * 0.75f + minLifeTime;
				shotsParticles = main.maxParticles;
				main.maxParticles = main.maxParticles * 2;

				main.loop = false;
				emission.enabled = false;
				prewarm = false;
			}
			else
			{
				// Continuous mode emits "rate" particles per second plus floor(rate) at once at
				// start; rate 4.7 gives 4.7 per second and an initial burst of 4.
				emission.rateOverTime = new ParticleSystem.MinMaxCurve(data.GetFloat("rate", 1f));
				emission.SetBursts(new []
				{
					new ParticleSystem.Burst(0f, (short)Mathf.FloorToInt(data.GetFloat("rate", 1f)))
				});
				main.loop = true;
			}

			Vector2 rotation = data.Get<Vector2>("rotation", Vector2.one);
			minRotation = rotation.x;
			maxRotation = rotation.y;
			// Only a placeholder start rotation; UpdateParticles replaces it per particle with a
			// random value in the range.
			main.startRotation = (minRotation + maxRotation) * 0.5f;
			
			// "life_rotation" is given in degrees and converted to radians; each particle spins at
			// a random constant rate between the two values.
			Vector2 lifeRotation = data.Get<Vector2>("life_rotation", Vector2.zero) * Mathf.PI / 180;

			ParticleSystem.RotationOverLifetimeModule rotationOverLifetime = particleSystem.rotationOverLifetime;

			rotationOverLifetime.separateAxes = false;
			rotationOverLifetime.z = new ParticleSystem.MinMaxCurve(lifeRotation.x, lifeRotation.y);
			rotationOverLifetime.enabled = true;
			
			Color32[] lifeColor = data.Get<Color32[]>("life_color");
			Vector2 lifeOpacity = data.Get<Vector2>("life_opacity", Vector2.zero);
			
			ParticleSystem.ColorOverLifetimeModule colorOverLifetime = particleSystem.colorOverLifetime;

			// Fade-in and fade-out are fractions of a particle's lifetime, clamped to 0..1. When
			// they overlap, eight even keys sample the product of both ramps; a sum above 1 needs
			// both to be nonzero, so there is no division by zero. Example: 0.6 and 0.6 at t = 3/7
			// gives about 0.71 × 0.95 ≈ 0.68.
			float fadeInTime = Mathf.Clamp01(lifeOpacity.x);
			float fadeOutTime = Mathf.Clamp01(lifeOpacity.y);
			List<GradientAlphaKey> alphaKeys = new List<GradientAlphaKey>(8);
			
			if (fadeInTime + fadeOutTime > 1)
			{
				for (int i = 0; i < 8; i++)
				{
					float time = i / 7f;
					alphaKeys.Add(new GradientAlphaKey(Mathf.Clamp01(time / fadeInTime) * Mathf.Clamp01((1f - time) / fadeOutTime), time));
				}
			}
			else
			{
				// Example: 0.2 and 0.3 give keys (0 at 0), (1 at 0.2), (1 at 0.7) and (0 at 1); a
				// zero fade drops its end key.
				if (fadeInTime != 0)
				{
					alphaKeys.Add(new GradientAlphaKey(0, 0));
				}
				alphaKeys.Add(new GradientAlphaKey(1, fadeInTime));
				alphaKeys.Add(new GradientAlphaKey(1, 1f - fadeOutTime));
				if (fadeOutTime != 0)
				{
					alphaKeys.Add(new GradientAlphaKey(0, 1));
				}
			}
			
			// Colour runs from life_color[0] at birth to life_color[1] at death.
			colorOverLifetime.color = new ParticleSystem.MinMaxGradient(
				new Gradient()
				{
					colorKeys = new []
					{
						new GradientColorKey(lifeColor[0], 0), 
						new GradientColorKey(lifeColor[1], 1)
					},
					alphaKeys = alphaKeys.ToArray()
				});
			colorOverLifetime.enabled = true;

			Vector3 velocity = data.Get<Vector3>("velocity", Vector3.zero);

			ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime = particleSystem.velocityOverLifetime;

			velocityOverLifetime.x = new ParticleSystem.MinMaxCurve(velocity.x);
			velocityOverLifetime.y = new ParticleSystem.MinMaxCurve(velocity.y);
			velocityOverLifetime.z = new ParticleSystem.MinMaxCurve(velocity.z);
			// Velocity and acceleration are constants applied in local space.
			velocityOverLifetime.space = ParticleSystemSimulationSpace.Local;
			velocityOverLifetime.enabled = true;

			Vector3 acceleration = data.Get<Vector3>("acceleration", Vector3.zero);

			ParticleSystem.ForceOverLifetimeModule forceOverLifetime = particleSystem.forceOverLifetime;

			forceOverLifetime.x = new ParticleSystem.MinMaxCurve(acceleration.x);
			forceOverLifetime.y = new ParticleSystem.MinMaxCurve(acceleration.y);
			forceOverLifetime.z = new ParticleSystem.MinMaxCurve(acceleration.z);
			forceOverLifetime.space = ParticleSystemSimulationSpace.Local;
			forceOverLifetime.enabled = true;

			Vector2 lifeSize = data.Get<Vector2>("life_size", Vector2.one);

			ParticleSystem.SizeOverLifetimeModule sizeOverLifetime = particleSystem.sizeOverLifetime;

			// The size multiplier runs linearly from |life_size.x| to |life_size.y| over the
			// lifetime, with start size 1.
			sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1.0f, new AnimationCurve(
				new Keyframe(0.0f, Mathf.Abs(lifeSize.x)),
				new Keyframe(1.0f, Mathf.Abs(lifeSize.y))));
			sizeOverLifetime.enabled = true;

			main.startSize = 1;
		}

		/// <summary> Reset </summary>
		public override void Reset()
		{
			// Builds the default material only once: the materialsClone check skips this on later
			// Resets. The shader path is "BookPlayer/" plus shaderName.
			if (noMaterials && materialsClone == null)
			{
				materialsClone = new Material[]{ new Material(Shader.Find($"BookPlayer/{shaderName}")){ mainTexture = Resources.Load<Texture2D>("Textures/default_particle")}};
				materials = materialsClone;
				ParticleSystemRenderer renderer = (ParticleSystemRenderer) meshRenderer;
				if (renderer != null)
				{
					renderer.sharedMaterials = materials;
				}
			}
			playing = false;
		}

		/// <summary> Get shader name </summary>
		protected override string GetShaderName(Hashtable data)
		{
			string shaderName;

			// The base name is "SoftParticles" when soft particles are enabled in a 3D, non-AR
			// scene, otherwise "Particles", and a "shader" entry replaces either. Suffixes follow
			// in order, so a popup scene with additive blending gives "ParticlesPopupAdditive".
			bool softParticlesEnabled = node.player.qualityManager.softParticlesEnabled;
			
			if (softParticlesEnabled && node.scene.type == Scene.Type.Scene3D 
				                    && node.scene.type != Scene.Type.Popup
									&& !node.project.IsAugmentedReality) 
				shaderName = data.Get<string>("shader", "SoftParticles");
			else
				shaderName = data.Get<string>("shader", "Particles");

			if (node.scene.type == Scene.Type.Popup)
			{
				shaderName += "Popup";
			}

			if (data.Get<string>("blending") == "additive")
			{
				shaderName += "Additive";
			}

			return shaderName;
		}

		/// <summary> Create mesh </summary>
		protected override void CreateMesh(Hashtable data)
		{
			if (data.ContainsKey("materials"))
			{
				base.CreateMesh(data);
			}
			else
			{
				// Without materials, each particle is a 2.56-unit square centred on the origin,
				// with white vertex colours and full 0..1 UVs.
				var vertices = new Vector3[]
				{
					new Vector3(-1.28f, -1.28f),
					new Vector3(+1.28f, -1.28f),
					new Vector3(+1.28f, +1.28f),
					new Vector3(-1.28f, +1.28f)
				};

				var colors = new Color32[]
				{
					new Color32(255, 255, 255, 255),
					new Color32(255, 255, 255, 255),
					new Color32(255, 255, 255, 255),
					new Color32(255, 255, 255, 255)
				};

				var triangles = new int[]{1, 0, 2, 2, 0, 3};

				var uv = new Vector2[]
				{
					new Vector2(0, 0),
					new Vector2(1, 0),
					new Vector2(1, 1),
					new Vector2(0, 1)
				};

				mesh = new Mesh();
				mesh.vertices = vertices;
				mesh.colors32 = colors;
				mesh.triangles = triangles;
				mesh.uv = uv;
				mesh.RecalculateBounds();
			}
		}

		private void LateUpdate()
		{
			UpdateParticles();
		}

		private void UpdateParticles(bool forceUpdate = false)
		{
			// Outside the camera branch below, the rotation axis stays +Z.
			Vector3 dir = new Vector3(0, 0, 1);
			// In a 3D scene with a flip book and no popup, mesh vertices are rotated by the camera
			// rotation, but only when it changed. The axis is set to point from the camera toward
			// this object.
			if (node.scene.type == Scene.Type.Scene3D && node.player.flipBook != null && node.scene.popup == null)
			{
				Quaternion q = node.player.flipBook.cameraControl.rayCamera.transform.rotation;
				if (q != prevQuaternion)
				{
					if (verticesOriginal == null)
					{
						verticesOriginal = mesh.vertices;
						verticesTemporary = mesh.vertices;
					}
					
					for (int i = 0; i < verticesOriginal.Length; i++)
					{
						verticesTemporary[i] = q * verticesOriginal[i];
					}
					mesh.vertices = verticesTemporary;

					prevQuaternion = q;
				}
				dir = -(node.player.flipBook.cameraControl.rayCamera.transform.position - transform.position).normalized;
			}

			// Outside 3D, a nonzero y component of this object's rotation quaternion adds 180 to
			// each fresh particle's rotation.
			int flip = node.scene.type != Scene.Type.Scene3D && transform.rotation.y != 0f ? 180 : 0;

			ParticleSystem.MainModule main = particleSystem.main;
			if (particles == null)
			{
				particles = new ParticleSystem.Particle[main.maxParticles];
			}
			
			Vector3 pos = node.transform.position;
			
			var count = particleSystem.GetParticles(particles);

			for (int i = 0; i < count; i++)
			{
				// A particle still above maxLifeTime + 1 must carry the oversized start lifetime.
				// Example: life_time (1, 3) with startLifetime 13 marks a new particle at about 13
				// > 4. After replacement its remaining life is below 3, so it is never picked
				// again. forceUpdate re-randomizes all particles.
				if (forceUpdate || particles[i].remainingLifetime > maxLifeTime + 1f)
				{
					float lifeTime = UnityEngine.Random.Range(minLifeTime, maxLifeTime);
					particles[i].startLifetime = lifeTime;
					particles[i].remainingLifetime = lifeTime;
					particles[i].rotation = UnityEngine.Random.Range(minRotation, maxRotation) + flip;
					if (!isPointShape && impulse != 0)
					{
						// Pushes the particle away from the node's position by impulse units of
						// speed.
						particles[i].velocity = particles[i].velocity + impulse * (particles[i].position - pos).normalized;
					}
				}
				// The axis is refreshed every frame for every particle, not only fresh ones.
				particles[i].axisOfRotation = dir;
			}
			
			particleSystem.SetParticles(particles, count);

			if (prewarming)
			{
				main.startLifetime = maxLifeTime + 10;
			}
		}

		private void FixedUpdate()
		{
			// Example: a "drift" x of 2 gives a bound of 1, so each 0.02-second fixed step changes
			// velocity.x by a random amount within ±0.02.
			if (hasDrift)
			{
				var count = particleSystem.GetParticles(particles);
			
				for (int i = 0; i < count; i++)
				{
					var velocity = particles[i].velocity;
					if (drift.x != 0)
					{
						velocity.x += UnityEngine.Random.Range(-drift.x, drift.x) * Time.fixedDeltaTime;
					}
					
					if (drift.y != 0)
					{
						velocity.y += UnityEngine.Random.Range(-drift.y, drift.y) * Time.fixedDeltaTime;
					}
					
					if (drift.z != 0)
					{
						velocity.z += UnityEngine.Random.Range(-drift.z, drift.z) * Time.fixedDeltaTime;
					}

					particles[i].velocity = velocity;
				}
			
				particleSystem.SetParticles(particles, count);
			}
		}
	}
}
