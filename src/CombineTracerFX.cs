	using UnityEngine;

	public class CombineTracerFX : MonoBehaviour
	{
		/// <summary>
		/// This is metres per inch.
		/// </summary>
		private const float U = 0.0254f;
		// Per-bolt radius jitter range, in inches.
		private const float StreakRadiusMinU = 10f;
		/// <summary>
		/// Dividing a 10-12 range by 11 gives a per-bolt width factor of about 0.91 to 1.09.
		/// </summary>
		private const float StreakRadiusMaxU = 12f;
		private const float TrailBackU = 150f;
		private const float RopeRadiusMinU = 1f;
		private const float RopeRadiusMaxU = 5f;
		private const float GlowBackU = 50f;
		private const float GlowRate = 50f;

		// Shared, lazily-created materials and textures.
		private static Material s_addMat, s_dotMat, s_smokeMat, s_smokeAddMat, s_sparkMat;
		private static Texture2D s_streakTex, s_softTex, s_smokeTex, s_sparkTex;

		private Transform m_follow;
		private Vector3 m_dir;
		private Vector3 m_last;
		private Vector3 m_origin;
		private bool m_released;
		private float m_length;
		private float m_width;
		private float m_distWidth;
		private LineRenderer m_outer;
		private LineRenderer m_core;

		// Lens quad, smoke trail, spark particles and glow dots.
		private MeshRenderer m_lens;
		private static Material s_lensMat;
		private static Mesh s_lensQuad;
		private static bool s_lensWarned;
		private TrailRenderer m_smoke;
		private float m_birth;
		private float m_lastFixed;
		private float m_releaseTime;
		private float m_ropeT;
		private float m_ropeAlpha;
		private Color m_ropeStart;
		private Renderer[] m_stockRends;

		private Vector3 m_stepPos;

		// Speeds measured over one physics step (1/visual framerate overstates jitter speed
		// at high fps and released bolts at low fps, both ways off).
		private const float MinBoltSpeed = 60f;  // m/s, about 130 mph.

		// Hard lifetime backstop: a projectile that stops without registering IsMoving()
		// would otherwise leave its tracer alive forever.
		private const float MaxBoltLife = 4f;
		private const float RopeFadeOutTime = 0.4f;

		// Spark “hair” picture: elongated streaks along the bolt.
		private ParticleSystem m_hairs;
		private ParticleSystem m_glints;
		private ParticleSystem m_glow;
		private float m_sparkDensity;
		private float m_sparkSize = 1f;
		private float m_sparkAcc;
		private float m_glowAcc;
		private float m_glowAlpha = 1f;
		private FistVR.BallisticProjectile m_bp;
		private int m_frames;
		private int m_stalled;
		private GunshipMainGunFire m_cfg;
		private float m_radiusJitter = 1f;
		private ParticleSystem.EmitParams m_glowParams = default(ParticleSystem.EmitParams);
		/// <summary>
		/// The tracer object is not parented to the round, so its world-space effects outlive the
		/// round.
		/// </summary>
		public static CombineTracerFX Create(Transform follow, Vector3 dir, GunshipMainGunFire c)
		{
			GameObject go = new GameObject("CombineTracerFX");
			go.transform.position = follow.position;
			CombineTracerFX t = go.AddComponent<CombineTracerFX>();
			t.Init(follow, dir, c);
			return t;
		}

		private void Init(Transform follow, Vector3 dir, GunshipMainGunFire c)
		{
			EnsureAssets();
			m_cfg = c;
			m_follow = follow;
			m_bp = follow.GetComponent<FistVR.BallisticProjectile>();
			m_dir = dir.normalized;
			// m_origin is the muzzle point, used for the length cap and the trail emitter limit.
			m_origin = m_last = follow.position;

			PulseBoltLook look = c.Look;
			m_length = c.BoltLength * look.BoltLengthScale;
			m_width = c.BoltWidth * look.BoltWidthScale;
			m_distWidth = c.BoltDistanceWidth;

			// Each bolt gets its own radius around the nominal width.
			m_radiusJitter = Random.Range(StreakRadiusMinU, StreakRadiusMaxU) / 11f;

			Color core = Color.Lerp(look.BoltCoreColor, look.BoltTailColor, 0.55f);
			// Outer glow: bolt colour at the head fading to the tail colour.
			m_outer = MakeLine("TracerOuter", s_addMat,
				new Color(look.BoltColor.r, look.BoltColor.g, look.BoltColor.b, 0.85f),
				look.BoltTailColor);
			// Inner core: core colour at the head.
			m_core = MakeLine("TracerCore", s_addMat, look.BoltCoreColor, core);

			// m_birth starts the MaxBoltLife backstop of 4 s.
			m_birth = Time.time;
			m_lastFixed = Time.fixedTime;
			m_stepPos = follow.position;
			// Capture the round's own renderers so they can be hidden while the tracer draws.
			m_stockRends = follow.GetComponentsInChildren<Renderer>(true);

			if (c.TracerSmoke)
			{
				// The trail lives on its own object near the tip; its world-space points
				// remain after the projectile is gone.
				GameObject smokeGo = new GameObject("TracerSmoke");
				smokeGo.transform.SetParent(transform, false);
				smokeGo.transform.position = m_origin;
				m_smoke = smokeGo.AddComponent<TrailRenderer>();
				// Additive or alpha-blended material, per look.
				m_smoke.sharedMaterial = look.TrailAdditive ? s_smokeAddMat : s_smokeMat;
				// The 0.02 s floor keeps a zero or negative TrailLifetime from reaching the trail.
				m_smoke.time = Mathf.Max(0.02f, look.TrailLifetime);
				// The trail is 6 in wide, 0.1524 m at scale 1.
				float tw = U * 6f * look.TrailWidthScale;
				m_smoke.startWidth = tw;
				m_smoke.endWidth = tw;
				m_smoke.autodestruct = false;
				m_smoke.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				m_smoke.receiveShadows = false;
				// Random blend between the two trail colours and a random opacity.
				m_ropeT = Random.value;
				m_ropeAlpha = Random.Range(150f, 180f) / 255f;
				SetRopeGradient(1f);
			}

			if (c.TracerSparks)
			{
				m_sparkDensity = look.SparkDensity;
				m_sparkSize = look.SparkSize;
				m_hairs = MakeSparkPS("TracerHairs", ParticleSystemRenderMode.Stretch, 200);
				ParticleSystemRenderer hr = m_hairs.GetComponent<ParticleSystemRenderer>();
				hr.lengthScale = 2f;   // short streaks: spawn-rate does the line
				hr.velocityScale = 0.07f;
				// Eye glints: round sparks, different colours.
				m_glints = MakeSparkPS("TracerGlints", ParticleSystemRenderMode.Billboard, 320);
			}

			if (c.TracerGlow)
			{
				// Glow dots: small soft haloes near the bolt, in varying colours.
				m_glowAlpha = look.GlowStrength;
				m_glow = MakeGlowPS();
			}

			if (EnsureLensAssets(c.BoltLensShader))
			{
				// Lens halo: a quad at the bolt head drawn with the lens shader.
				GameObject lens = new GameObject("TracerLens");
				lens.transform.SetParent(transform, false);
				lens.AddComponent<MeshFilter>().sharedMesh = s_lensQuad;
				m_lens = lens.AddComponent<MeshRenderer>();
				m_lens.sharedMaterial = s_lensMat;
				m_lens.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				m_lens.receiveShadows = false;
				m_lens.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
				m_lens.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
			}

			// The first call places the lines on the spawn frame. With no move yet, travel is zero
			// and the bolt has zero length.
			UpdateVisuals();
		}

		// Colourful elongated sparks: Stretch streaks along the bolt (the hair picture)
		// and Billboard glints (eyes). Emitted around the bolt line.
		private ParticleSystem MakeSparkPS(string n, ParticleSystemRenderMode mode, int max)
		{
			GameObject go = new GameObject(n);
			// Construct inactive: an activated PS can start emitting before its modules
			// are configured; activating after setup avoids that.
			go.SetActive(false);
			go.transform.SetParent(transform, false);
			go.transform.position = Vector3.zero;
			go.transform.rotation = Quaternion.identity;
			ParticleSystem ps = go.AddComponent<ParticleSystem>();
			var main = ps.main;
			main.loop = false;
			main.playOnAwake = false;
			// World space: particles keep the exact velocity they were emitted with.
			main.simulationSpace = ParticleSystemSimulationSpace.World;
			main.maxParticles = max;
			main.startSpeed = 0f;
			main.gravityModifier = 0f;
			var e = ps.emission;
			e.enabled = false;
			var sh = ps.shape;
			sh.enabled = false;
			// Per-particle colours come from the emit parameters; the lifetime module
			// only fades alpha in and out.
			var col = ps.colorOverLifetime;
			col.enabled = true;
			Gradient g = new Gradient();
			g.SetKeys(
				new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
				new GradientAlphaKey[] {
					new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.1f),
					new GradientAlphaKey(0.7f, 0.5f), new GradientAlphaKey(0f, 1f) });
			col.color = new ParticleSystem.MinMaxGradient(g);
			ParticleSystemRenderer r = go.GetComponent<ParticleSystemRenderer>();
			r.material = s_sparkMat;
			r.renderMode = mode;
			r.maxParticleSize = 1f;
			r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			r.receiveShadows = false;
			go.SetActive(true);
			return ps;
		}

		private LineRenderer MakeLine(string n, Material mat, Color head, Color tail)
		{
			GameObject go = new GameObject(n);
			go.transform.SetParent(transform, false);
			LineRenderer r = go.AddComponent<LineRenderer>();
			r.useWorldSpace = true;
			r.SetVertexCount(2);
			r.material = mat;
			r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			r.receiveShadows = false;
			// The tail colour's alpha is forced to 0, so each line fades out toward its tail.
			tail.a = 0f;
			r.SetColors(head, tail);
			return r;
		}

		// Rope colour runs from its start colour to the fade colour; alpha fades out along
		// the trail and is scaled by 'fade'.
		private void SetRopeGradient(float fade)
		{
			PulseBoltLook look = m_cfg.Look;
			m_ropeStart = Color.Lerp(look.TrailColorA, look.TrailColorB, m_ropeT);
			Gradient g = new Gradient();
			GradientColorKey[] ck;
			float fp = Mathf.Clamp(look.TrailFadePoint, 0.01f, 1f);
			// With the fade point at the end, the middle key would share time 1 with the last key,
			// so only two keys are used.
			if (fp >= 0.999f)
			{
				// Fade point at the very end = fade from the start.
				ck = new GradientColorKey[] {
					new GradientColorKey(m_ropeStart, 0f), new GradientColorKey(look.TrailFadeColor, 1f) };
			}
			else
			{
				ck = new GradientColorKey[] {
					new GradientColorKey(m_ropeStart, 0f),
					new GradientColorKey(look.TrailFadeColor, fp),
					new GradientColorKey(look.TrailFadeColor, 1f) };
			}
			g.SetKeys(ck,
				new GradientAlphaKey[] { new GradientAlphaKey(Mathf.Clamp01(m_ropeAlpha * look.TrailOpacity) * fade, 0f), new GradientAlphaKey(0f, 1f) });
			m_smoke.colorGradient = g;
		}

		private void Update()
		{
			// Before release UpdateVisuals sets the gradient at full strength each frame, so this
			// only drives the post-release fade.
			if (!m_released || m_smoke == null || !m_smoke.enabled)
			{
				return;
			}
			// The fade runs from 1 at release to 0 after 0.4 s, e.g. 0.5 at 0.2 s. This ends
			// before the object is destroyed 0.65 s after release.
			float fade = 1f - (Time.time - m_releaseTime) / RopeFadeOutTime;
			if (fade <= 0f)
			{
				m_smoke.enabled = false;
				return;
			}
			SetRopeGradient(fade);
		}

		private void LateUpdate()
		{
			if (m_released)
			{
				return;
			}
			if (m_stockRends != null)
			{
				for (int i = 0; i < m_stockRends.Length; i++)
				{
					// This is checked every frame, so a renderer enabled again after capture is
					// hidden again. Destroyed renderers are skipped.
					if (m_stockRends[i] != null && m_stockRends[i].enabled) { m_stockRends[i].enabled = false; }
				}
			}
			// The tracer is released when the round is destroyed or deactivated.
			if (m_follow == null || !m_follow.gameObject.activeInHierarchy)
			{
				Release();
				return;
			}
			m_frames++;
			// The release checks are skipped on the first LateUpdate after creation, so the round
			// gets one frame to be moved before IsMoving and speed are judged.
			if (m_frames > 1)
			{
				if (m_bp != null && !m_bp.IsMoving())
				{
					Release();
					return;
				}
				if (Time.time - m_birth > MaxBoltLife)
				{
					Release();
					return;
				}
				// Two consecutive physics steps under the speed threshold release –
				// one slow step must not cut the line short.
				if (Time.fixedTime > m_lastFixed)
				{
					// Speed is measured only after at least one new physics step, so dt is never
					// zero. Example: 0.5 m in a 0.02 s step is 25 m/s, under the 60 m/s threshold.
					float dt = Time.fixedTime - m_lastFixed;
					float dist = (m_follow.position - m_stepPos).magnitude;
					float spd = dist / dt;
					m_lastFixed = Time.fixedTime;
					m_stepPos = m_follow.position;
					if (spd < MinBoltSpeed)
					{
						// Only two measurements in a row below MinBoltSpeed release the tracer,
						// and any faster step resets the count.
						if (++m_stalled >= 2)
						{
							Release();
							return;
						}
					}
					else
					{
						m_stalled = 0;
					}
				}
			}
			UpdateVisuals();
		}

		private void UpdateVisuals()
		{
			Vector3 curr = m_follow.position;
			Vector3 prev = m_last;
			Vector3 move = curr - m_last;
			// Moves under 1 mm (squared 1e-6) keep the previous direction, so m_dir is never
			// normalised from a near-zero vector.
			if (move.sqrMagnitude > 1e-6f)
			{
				m_dir = move.normalized;
			}
			m_last = curr;

			EmitSparks(prev, curr);

			if (m_cfg != null)
			{
				PulseBoltLook look = m_cfg.Look;
				Color core = Color.Lerp(look.BoltCoreColor, look.BoltTailColor, 0.55f);
				m_outer.SetColors(
					new Color(look.BoltColor.r, look.BoltColor.g, look.BoltColor.b, 0.85f),
					new Color(look.BoltTailColor.r, look.BoltTailColor.g, look.BoltTailColor.b, 0f));
				m_core.SetColors(
					new Color(look.BoltCoreColor.r, look.BoltCoreColor.g, look.BoltCoreColor.b, 1f),
					new Color(core.r, core.g, core.b, 0f));
				// Re-read per frame so live edits apply without re-equipping.
				m_length = m_cfg.BoltLength * look.BoltLengthScale;
				m_width = m_cfg.BoltWidth * look.BoltWidthScale;
				if (m_smoke != null)
				{
					SetRopeGradient(1f);
					float tw = U * 6f * look.TrailWidthScale;
					m_smoke.startWidth = tw;
					m_smoke.endWidth = tw;
					m_smoke.time = Mathf.Max(0.02f, look.TrailLifetime);
					Material want = look.TrailAdditive ? s_smokeAddMat : s_smokeMat;
					if (m_smoke.sharedMaterial != want) { m_smoke.sharedMaterial = want; }
				}
				m_glowAlpha = look.GlowStrength;
				m_sparkDensity = look.SparkDensity;
				m_sparkSize = look.SparkSize;
			}

			// HL2 parity: length is a distance cap from the muzzle, width grows with distance.
			float traveled = Vector3.Distance(curr, m_origin);
			// Length is capped by distance from the muzzle, so the tail never reaches behind it.
			// Example: a 2 m bolt that has travelled 0.5 m draws 0.5 m.
			float len = Mathf.Min(m_length, traveled);
			Vector3 tail = curr - m_dir * len;

			float dw = m_width * m_radiusJitter;
			Camera cam = Camera.main;
			if (cam != null)
			{
				// Width grows linearly with camera distance. Example: m_distWidth 0.001 at 100 m
				// adds 0.1 m.
				dw += Vector3.Distance(cam.transform.position, curr) * m_distWidth;
			}

			m_outer.SetPosition(0, curr);
			m_outer.SetPosition(1, tail);
			// The outer line tapers to 30% at the tail. The core runs from 30% to 8% of the outer
			// head width.
			m_outer.SetWidth(dw, dw * 0.3f);
			m_core.SetPosition(0, curr);
			m_core.SetPosition(1, tail);
			m_core.SetWidth(dw * 0.3f, dw * 0.08f);

			if (m_lens != null)
			{
				PulseBoltLook lk = m_cfg.Look;
				m_lens.enabled = lk.BoltLens && lk.LensStrength > 0f;
				m_lens.transform.position = curr;
				// The lens quad scales with the bolt width.
				m_lens.transform.localScale = Vector3.one * Mathf.Max(1e-3f, dw * lk.LensSize);
				// s_lensMat is static and shared by every tracer, so all lenses draw with the last
				// _Ring value set.
				s_lensMat.SetFloat("_Ring", lk.LensStrength);
			}

			if (m_smoke != null)
			{
				// The trail emitter sits up to 150 inches behind the tip, never behind
				// the muzzle.
				float emitD = Mathf.Min(TrailBackU * U, traveled);
				m_smoke.transform.position = curr - m_dir * emitD;
			}
			EmitGlow(prev, curr, traveled);
		}

		// Body glow: a spray of small coloured dots near the round, per-dot alpha 10-15.

		private ParticleSystem MakeGlowPS()
		{
			GameObject go = new GameObject("TracerGlow");
			go.SetActive(false);
			go.transform.SetParent(transform, false);
			go.transform.position = Vector3.zero;
			go.transform.rotation = Quaternion.identity;
			ParticleSystem ps = go.AddComponent<ParticleSystem>();
			var main = ps.main;
			main.loop = false;
			main.playOnAwake = false;
			main.simulationSpace = ParticleSystemSimulationSpace.World;
			main.maxParticles = 8;
			main.startSpeed = 0f;
			main.gravityModifier = 0f;
			var e = ps.emission;
			e.enabled = false;
			var sh = ps.shape;
			sh.enabled = false;
			var so = ps.sizeOverLifetime;
			so.enabled = true;
			so.size = new ParticleSystem.MinMaxCurve(1f,
				AnimationCurve.Linear(0f, 1f, 1f, 0f));
			ParticleSystemRenderer r = go.GetComponent<ParticleSystemRenderer>();
			r.material = s_dotMat;
			r.renderMode = ParticleSystemRenderMode.Billboard;
			r.maxParticleSize = 4f;
			r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			r.receiveShadows = false;
			go.SetActive(true);
			return ps;
		}

		private void EmitGlow(Vector3 from, Vector3 to, float traveled)
		{
			if (m_glow == null)
			{
				return;
			}
			float dt = Time.deltaTime;
			if (dt <= 0f)
			{
				return;
			}
			m_glowAcc += GlowRate * dt;
			int cnt = Mathf.Min((int)m_glowAcc, 4);
			// The whole part is removed even when cnt was capped at 4, so surplus dots are
			// dropped, not carried over. At 50 per second and 90 fps about 0.56 dots accrue each
			// frame, so roughly every other frame emits one.
			m_glowAcc -= (int)m_glowAcc;
			if (cnt <= 0)
			{
				return;
			}
			// Dot velocity = round velocity: they ride the line rigidly instead of
			// drifting off behind as the round moves on.
			Vector3 vel = (to - from) / dt;
			// The anchor is 50 in (1.27 m) behind the tip, or the muzzle point if the round has
			// travelled less.
			Vector3 anchor = to - m_dir * Mathf.Min(GlowBackU * U, traveled);
			for (int i = 0; i < cnt; i++)
			{
				Color c = Color.Lerp(m_cfg.Look.GlowColorA, m_cfg.Look.GlowColorB, Random.value);
				// This gives a base alpha of about 0.04 to 0.06, scaled by GlowStrength.
				c.a = Mathf.Clamp01(Random.Range(10f, 15f) / 255f * m_glowAlpha);
				m_glowParams.position = anchor;
				m_glowParams.velocity = vel;
				m_glowParams.startLifetime = Random.Range(0.02f, 0.05f);
				// At GlowSize 1 this is about 15.2 to 17.8 m. The renderer caps on-screen size at
				// maxParticleSize.
				m_glowParams.startSize = 2f * Random.Range(300f, 350f) * U * m_cfg.Look.GlowSize; // 300-350 in (half-extents -> 2x)
				m_glowParams.startColor = c;
				m_glow.Emit(m_glowParams, 1);
			}
		}

		private Color RandomSparkColor()
		{
			PulseBoltLook look = m_cfg.Look;
			switch (Random.Range(0, 4))
			{
				case 0: return look.SparkColorA;
				case 1: return look.SparkColorB;
				case 2: return look.SparkColorC;
				default: return look.SparkColorD;
			}
		}

		// Sparks scattered in a radial band around the bolt line (about 3-68 cm out),
		// flying along the direction of travel.
		private void EmitSparks(Vector3 from, Vector3 to)
		{
			if (m_hairs == null)
			{
				return;
			}
			float dist = Vector3.Distance(from, to);
			if (dist < 0.001f)
			{
				return;
			}
			// Constant density along the travelled distance.
			m_sparkAcc += dist * m_sparkDensity * 0.35f;
			int count = Mathf.Min((int)m_sparkAcc, 16);
			// As with the glow, only the fraction carries over and sparks beyond 16 in a frame are
			// dropped. Example: 1 m moved at density 10 gives 3.5, so 3 sparks now and 0.5 kept.
			m_sparkAcc -= (int)m_sparkAcc;
			Vector3 axis = (to - from) / dist; // travel direction
			ParticleSystem.EmitParams ep = default(ParticleSystem.EmitParams);
			ParticleSystem.EmitParams epg = default(ParticleSystem.EmitParams);
			for (int i = 0; i < count; i++)
			{
				// Random finite direction, projected perpendicular to travel.
				Vector3 r = Vector3.Cross(axis, Random.onUnitSphere);
				// The cross product nears zero when the random direction is almost parallel to
				// travel. Such sparks are skipped, so fewer than count may be emitted.
				if (r.sqrMagnitude < 1e-4f)
				{
					continue; // parallel: no spread component – skip rather than invent an axis
				}
				r = r.normalized;
				// Perpendicular distance from the axis, weighted to the inner range.
				float perp = 0.03f + 0.65f * Mathf.Pow(Random.value, 1.6f);
				Vector3 p = Vector3.Lerp(from, to, Random.value) + r * perp;
				float speed = Random.Range(25f, 90f); // ~25-90 m/s along the bolt
				Vector3 v = axis * speed;
				float life = Random.Range(0.2f, 0.5f);

				ep.position = p;
				ep.velocity = v;
				ep.startLifetime = life;
				ep.startSize = 0.012f * m_sparkSize; // visual only, not collision
				ep.startColor = RandomSparkColor();
				m_hairs.Emit(ep, 1); // Stretch hair

				// Eye glints: short burst riding the same origin/velocity, each in one of
				// four colours so the sparks read as colourful rather than white.
				int n = Random.Range(1, 4);
				// Glints spread over half a stride either side of the spark. A stride is 1.79 m at
				// 25 m/s and 6.34 m at 90 m/s.
				float stride = speed * 0.07f + 0.04f;
				for (int g = 0; g < n; g++)
				{
					epg.position = p + axis * (Random.Range(-0.5f, 0.5f) * stride);
					epg.velocity = v;
					epg.startLifetime = life;
					// Occasional larger glints: 20% at 1.8x size.
					float mag = Random.value < 0.2f ? 1.8f : 1f;
					epg.startSize = Random.Range(0.025f, 0.05f) * mag * m_sparkSize;
					epg.startColor = RandomSparkColor();
					m_glints.Emit(epg, 1);
				}
			}
		}

		private void Release()
		{
			// Release runs once, because LateUpdate returns early once m_released is set. Lines,
			// sparks and lens go at once and only the smoke trail lingers.
			m_released = true;
			m_releaseTime = Time.time;
			if (m_smoke != null)
			{
				// Keep the smoke GO at the last tip point: the points behind it still hold
				// their world positions, so the rope fades out in place.
				m_smoke.transform.position = m_follow != null ? m_follow.position : m_last;
			}
			if (m_hairs != null) { m_hairs.Clear(true); } // no sparks sprayed out behind at the drop point
			if (m_glints != null) { m_glints.Clear(true); }
			if (m_glow != null) { m_glow.Clear(true); }
			m_outer.enabled = false;
			m_core.enabled = false;
			if (m_lens != null) { m_lens.enabled = false; }
			// The round can outlive its tracer (too slow, or past MaxBoltLife), so its own
			// renderers are shown again. Destroyed renderers are skipped.
			if (m_stockRends != null)
			{
				for (int i = 0; i < m_stockRends.Length; i++)
				{
					if (m_stockRends[i] != null) { m_stockRends[i].enabled = true; }
				}
			}
			// No smoke: tear down at once. With a rope the object stays for the fade-out.
			Destroy(gameObject, m_smoke != null ? 0.65f : 0f);
		}

		// Shared lens material and quad. Without a supported shader, warn once and draw
		// no lens.
		private static bool EnsureLensAssets(Shader sh)
		{
			// The lens assets are built once. After that the shader passed in by later tracers is
			// ignored.
			if (s_lensMat != null) { return true; }
			if (sh == null) { sh = Shader.Find("HMG/BoltLensing"); }
			if (sh == null || !sh.isSupported)
			{
				// The static flag limits this warning to a single log, however many tracers fail.
				if (!s_lensWarned) { s_lensWarned = true; Debug.LogWarning("HMG: BoltLensShader is not assigned or not supported, bolts have no lens."); }
				return false;
			}
			s_lensMat = new Material(sh);
			s_lensQuad = new Mesh();
			s_lensQuad.vertices = new Vector3[] {
				new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f),
				new Vector3(0.5f, 0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f) };
			// Two triangles forming the quad.
			s_lensQuad.triangles = new int[] { 0, 2, 1, 0, 3, 2 };
			// Fixed bounds for the quad.
			s_lensQuad.bounds = new Bounds(Vector3.zero, Vector3.one);
			return true;
		}

		private static void EnsureAssets()
		{
			// If any of the five materials is missing, all textures and materials are rebuilt and
			// replace the old references.
			if (s_addMat != null && s_dotMat != null && s_smokeMat != null && s_smokeAddMat != null && s_sparkMat != null) { return; }
			s_streakTex = new Texture2D(2, 32, TextureFormat.RGBA32, false);
			s_streakTex.wrapMode = TextureWrapMode.Clamp;
			s_smokeTex = new Texture2D(2, 32, TextureFormat.RGBA32, false);
			s_smokeTex.wrapMode = TextureWrapMode.Clamp;
			for (int y = 0; y < 32; y++)
			{
				// t is 0 at the centre rows and near 1 at the edges. The smoothstep below gives a
				// soft band across the strip.
				float t = Mathf.Abs((y + 0.5f) / 32f * 2f - 1f);
				float v = Mathf.Clamp01(1f - t);
				v = v * v * (3f - 2f * v);
				for (int x = 0; x < 2; x++)
				{
					s_streakTex.SetPixel(x, y, new Color(v, v, v, v));
					// White RGB so the renderer's tint drives the colour; shape in alpha.
					s_smokeTex.SetPixel(x, y, new Color(1f, 1f, 1f, v));
				}
			}
			s_streakTex.Apply();
			s_smokeTex.Apply();
			// Round glow dot for the spray around the bolt line.
			s_softTex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
			s_softTex.wrapMode = TextureWrapMode.Clamp;
			int softSize = s_softTex.width;
			for (int y = 0; y < softSize; y++)
			{
				for (int x = 0; x < softSize; x++)
				{
					float u = (x + 0.5f) / softSize * 2f - 1f;
					float v = (y + 0.5f) / softSize * 2f - 1f;
					float r = Mathf.Clamp01(1f - Mathf.Sqrt(u * u + v * v));
					r = r * r * (3f - 2f * r);
					s_softTex.SetPixel(x, y, new Color(r, r, r, r));
				}
			}
			s_softTex.Apply();
			// Spark tile, 32x32, round falloff.
			s_sparkTex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
			s_sparkTex.wrapMode = TextureWrapMode.Clamp;
			int tileSize = s_sparkTex.width;
			for (int y = 0; y < tileSize; y++)
			{
				for (int x = 0; x < tileSize; x++)
				{
					float u = (x + 0.5f) / tileSize * 2f - 1f;
					float v = (y + 0.5f) / tileSize * 2f - 1f;
					float r = Mathf.Clamp01(1f - Mathf.Sqrt(u * u + v * v));
					r *= r; // quadratic falloff
					s_sparkTex.SetPixel(x, y, new Color(r, r, r, r));
				}
			}
			s_sparkTex.Apply();
			// Each fallback is tried in turn. Sprites/Default is the last resort.
			Shader sh = Shader.Find("Legacy Shaders/Particles/Additive");
			if (sh == null) { sh = Shader.Find("Particles/Additive"); }
			if (sh == null) { sh = Shader.Find("Sprites/Default"); }
			Material m = new Material(sh);
			m.mainTexture = s_streakTex;
			// In the legacy particle shaders the tint is doubled, so 0.5 grey leaves texture and
			// vertex colours unchanged.
			if (m.HasProperty("_TintColor")) { m.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f)); }
			s_addMat = m;
			Material d = new Material(sh);
			d.mainTexture = s_softTex;
			if (d.HasProperty("_TintColor")) { d.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f)); }
			s_dotMat = d;
			// Eye-glint material: same additive shader, round soft spark.
			Material sp = new Material(sh);
			sp.mainTexture = s_sparkTex;
			if (sp.HasProperty("_TintColor")) { sp.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f)); }
			s_sparkMat = sp;
			// Alpha-blended smoke material: can darken what is behind it.
			Shader shSmoke = Shader.Find("Legacy Shaders/Particles/Alpha Blended");
			if (shSmoke == null) { shSmoke = Shader.Find("Particles/Alpha Blended"); }
			if (shSmoke == null) { shSmoke = sh; }
			s_smokeMat = new Material(shSmoke);
			s_smokeMat.mainTexture = s_smokeTex;
			if (s_smokeMat.HasProperty("_TintColor")) { s_smokeMat.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f)); }
			// Additive smoke material: can only brighten.
			s_smokeAddMat = new Material(sh);
			s_smokeAddMat.mainTexture = s_smokeTex;
			if (s_smokeAddMat.HasProperty("_TintColor")) { s_smokeAddMat.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f)); }
		}
	}
