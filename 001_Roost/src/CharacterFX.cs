/*
 * Drives a character's visual and audio feedback. It plays footstep sounds and particles chosen by
 * the terrain last touched, and runs overlay-colour flashes and looping glows on materials that
 * have _OverlayColor. It also handles the dissolve fade on death, dash trails, shell ejection,
 * floating combat text and sounds attached to the character. It reaches its owning BaseEntity
 * through EntityComponent for the centre and ownership checks. The glow effects share the overlay
 * property and two flags: StartGlowLoop clears m_isGlowing to stop the running loop, and the new
 * loop waits for m_glowLoopActive to drop before it takes over.
 */
using Roost;
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Debug = Roost.Debug;

public class CharacterFX : EntityComponent<BaseEntity>
{
    #region Fields
    /// <summary>
    /// Inspector-filled references to body transforms. The arrays start empty, so a character
    /// without feet gets no step particles.
    /// </summary>
    [System.Serializable]
    public class Body
    {
        // NOTE: Assumes a pre-constructed array of the transform objects.
        public Transform[] feet = new Transform[0];
        // NOTE: Assumes a pre-constructed array of the transform objects.
        public Transform[] hands = new Transform[0];
        public Transform root;
        /// <summary>
        /// Optional, because QuickStutter does nothing when it is null.
        /// </summary>
        public BodyStutter bodyStutter;
    }

    #region Body/Mesh
    [Header("Body/Mesh")]
    [SerializeField]
    private Renderer[] m_meshes = new Renderer[0];
    [SerializeField]
    private Body m_bodyParts = new Body();
    public Body BodyParts { get { return this.m_bodyParts; } }
    #endregion

    #region Sound Effects
    [Header("Sound Effects")]
    [SerializeField]
    private SoundSet m_soundSet;
    #endregion

    #region Interaction
    [Header("Interaction")]
    [SerializeField]
    private AudioClip m_customStepSound;
    /// <summary>
    /// Replaced at runtime by the TerrainFX of the last Terrain-tagged object the controller
    /// touched. Steps make no sound or effect while it is null.
    /// </summary>
    [SerializeField]
    private TerrainFX m_terrainFX;
    /// <summary>
    /// Effect that SetDashTrail spawns once under each of m_dashTrailParents.
    /// </summary>
    [SerializeField]
    private Transform m_dashTrail;
    [Header("Dash Trails")]
    [SerializeField]
    private Transform[] m_dashTrailParents = new Transform[0];
    #endregion

    #region Misc.
    [Header("Misc.")]
    [SerializeField]
    private Rigidbody m_gunShellPrefab;
    [SerializeField]
    private Texture2D m_grimmFadeTexture;
    [SerializeField]
    private float m_grimmDeathFadeTime = 2.0f;
    public float GrimmDeathFadeTime { get { return m_grimmDeathFadeTime; } }
    #endregion
    private Animation m_animation;
    /// <summary>
    /// m_isGlowing tells the current glow loop to keep running. m_glowLoopActive marks that a loop
    /// coroutine still owns the overlay, so a new loop waits for it to finish.
    /// </summary>
    private bool m_isGlowing, m_glowLoopActive;
    /// <summary>
    /// The current char-relative sound object. CharSourceSound destroys the previous one, so only
    /// the latest keeps playing.
    /// </summary>
    private GameObject m_charSource;

    /// <summary>
    /// Seconds for one flash transition, and also the hold between flashing in and fading back.
    /// </summary>
    private const float FlashTime = 0.075f;

    /// <summary>
    /// White with zero alpha. This resting overlay value is restored after flashes and glows.
    /// </summary>
    private Color OriginalOverlayColor =
        new Color(1, 1, 1, 0);
    #endregion

    #region Properties
    #endregion

    #region Unity Methods
    protected override void Awake()
    {
        base.Awake();
        m_animation = GetComponent<Animation>();
        Debug.Assert(m_animation != null);
        // Requires the Animation component fetched above.
        this.CheckAltIdle();
    }
    #endregion

    #region Foot Events
    /// <summary>
    /// Animation events pass floats, so the foot index is truncated here: 1.0 becomes foot 1.
    /// </summary>
    private void StepCall(float footNumber)
    {
        this.Step((int)footNumber);
    }
    private void Step(int footNumber)
    {
        if (this.m_terrainFX != null)
        {
            // A custom step sound replaces the terrain's sound and plays louder, at 0.3 instead of
            // 0.05.
            if (this.m_customStepSound == null)
            {
                SFXManager.Instance.CreateSound(this.transform.position,
                    this.m_terrainFX.stepSound, 0.05f);
            }
            else
            {
                SFXManager.Instance.CreateSound(this.transform.position,
                    this.m_customStepSound, 0.3f);
            }

            // footNumber must be a valid index into feet. The effect is parented to that foot so
            // it follows the foot.
            if (this.m_terrainFX.stepFX != null &&
                this.m_bodyParts.feet.Length > 0)
            {
                var fx = Instantiate(this.m_terrainFX.stepFX,
                    this.m_bodyParts.feet[footNumber].position,
                    this.m_terrainFX.stepFX.transform.rotation);
                Debug.Assert(fx != null);
                fx.transform.parent =
                    this.m_bodyParts.feet[footNumber];
            }
        }
    }
    #endregion
    #region Collision Detection Stuff
    private void OnControllerColliderHit(
        ControllerColliderHit hit)
    {
        // Only Terrain-tagged objects change the step effects. A Terrain object without TerrainFX
        // sets the field to null, which silences steps.
        if (hit.transform.CompareTag("Terrain"))
        {
            this.m_terrainFX = hit.transform.GetComponent<TerrainFX>();
        }
    }
    #endregion

    #region Public methods
    // Completely resets any changes this FX scripted might have made to the
    // entity.
    private void ClearState()
    {
        // Makes the meshes visible again, ends any glow loop and resets the overlay colour.
        SetVisibility(true);
        StopGlowLoop();
        this.ResetMaterialOverlayColor();
    }
    private const string MaterialProperty_OverlayColor = "_OverlayColor";
    private void ResetMaterialOverlayColor()
    {
        foreach (var material in this.GetMaterialsWithProperty(MaterialProperty_OverlayColor))
        {
            material.SetColor(MaterialProperty_OverlayColor,
                this.OriginalOverlayColor);
        }
    }
    private void CheckAltIdle()
    {
        // Only characters with an "Idle Alt" state get an event. It is added to the default clip
        // at one "Idle" length and calls AddIdleTimer if a component defines it.
        if (this.m_animation["Idle Alt"] != null)
        {
            AnimationEvent idleTimer = new AnimationEvent();
            idleTimer.time = m_animation["Idle"].clip.length;
            idleTimer.messageOptions = SendMessageOptions.DontRequireReceiver;
            idleTimer.functionName = "AddIdleTimer";
            m_animation.clip.AddEvent(idleTimer);
        }
    }
    
    public void EjectShell(Vector3 spawnPosition)
    {
        Debug.Assert(this.m_gunShellPrefab != null);
        // The shell has no parent. It gets an integer explosion force from 5 to 14, centred on the
        // character, with radius 5 and upward modifier 3.
        var shell = Roost.Util.InstantiatePrefab<Rigidbody>(
            this.m_gunShellPrefab, spawnPosition,
            this.m_gunShellPrefab.transform.rotation, null);
        Debug.Assert(shell != null);
        shell.AddExplosionForce(UnityEngine.Random.Range(5, 15),
            this.transform.position, 5f, 3f);
    }
    #endregion
    #region Glow Effects
    public void GlowFlash(Color flashColor)
    {
        this.StartCoroutine(GlowFlash_Coroutine(flashColor));
    }
    private IEnumerator GlowFlash_Coroutine(Color flashColor)
    {
        // Starts one GlowMaterial coroutine for each overlay material, each fading toward the
        // given colour over FlashTime.
        Action<Color> glow = (color) =>
            {
                foreach (var material in this.GetMaterialsWithProperty(MaterialProperty_OverlayColor))
                {
                    this.StartCoroutine(GlowMaterial(material, color));
                }
            };
        // The sequence is: fade in, hold for FlashTime, start fading back to the resting overlay,
        // and also set the resting overlay at once.
        glow(flashColor);
        yield return new WaitForSeconds(FlashTime);
        glow(this.OriginalOverlayColor);
        this.ResetMaterialOverlayColor();
    }
    private IEnumerator GlowMaterial(Material material, Color color)
    {
        Debug.Assert(material != null);
        Debug.Assert(material.HasProperty(MaterialProperty_OverlayColor));

        // The fade starts from the material's current colour, so a flash that begins mid-glow
        // fades from that tint. timer / FlashTime passes 1 after about five frames at 60 fps, and
        // Color.Lerp clamps the value.
        Color curColor = material.GetColor(MaterialProperty_OverlayColor);

        float timer = 0;
        while (timer < FlashTime)
        {
            timer += Time.deltaTime;
            material.SetColor(MaterialProperty_OverlayColor,
                Color.Lerp(curColor, color, timer / FlashTime));
            yield return new WaitForEndOfFrame();
        }
    }
    
    /**
     * @brief This function is called to start the glowing animation
     * for the material associated with this character.
     * @param newColor - A value of type 'Color' denoting the color it
     * will be tinted with using the Lerp function.
     * @param glowSpeed - A value of type 'float' denoting the speed
     * of the glowing cycle.
     **/
    public void StartGlowLoop(Color newColor, float glowSpeed)
    {
        // Clearing m_isGlowing makes the running loop exit on its next frame. The new loop waits
        // for that before it starts.
        this.StopGlowLoop();
        this.StartCoroutine(GlowLoop(newColor, glowSpeed));
    }
    public void StopGlowLoop()
    {
        this.m_isGlowing = false;
    }
    private IEnumerator GlowLoop(Color color, float glowSpeed)
    {
        // Waits until a previous loop has restored the overlay and released the flag.
        while (m_glowLoopActive)
        {
            yield return new WaitForEndOfFrame();
        }
        Debug.Assert(!this.m_glowLoopActive);
        this.m_glowLoopActive = true;
        this.m_isGlowing = true;
        float loopTimer = 0;

        while (m_isGlowing)
        {
            // PingPong bounces between 0 and 1. With glowSpeed 2, the tint goes from rest to full
            // colour and back once per second.
            loopTimer = Mathf.PingPong(glowSpeed * Time.time, 1.0f);
            foreach (var material in this.GetMaterialsWithProperty(MaterialProperty_OverlayColor))
            {
                material.SetColor(MaterialProperty_OverlayColor, Color.Lerp(this.OriginalOverlayColor, color, loopTimer));
            }
            yield return new WaitForEndOfFrame();
        }

        // When stopped, the loop returns the overlay to rest before it releases the flag.
        foreach (var material in this.GetMaterialsWithProperty(MaterialProperty_OverlayColor))
        {
            material.SetColor(MaterialProperty_OverlayColor, this.OriginalOverlayColor);
        }
        this.m_glowLoopActive = false;
    }
    #endregion
    #region Visibility and Movement effects
    public void SetVisibility(bool visible)
    {
        foreach (Renderer m in this.m_meshes)
        {
            // The global ShowCharacters setting can hide meshes even when visible is true.
            m.enabled = visible && GlobalSettings.ShowCharacters;
        }
    }

    public void AbilityStart()
    {
        // Spawns the ability effect at the body root and flashes the character white.
        FXManager.Instance.UseAbility(this.m_bodyParts.root);
        GlowFlash(Color.white);
    }
    #endregion

    #region Sounds Effects
    public void CallSound(AudioClip clip)
    {
        const float AnimationSoundVolume = 0.25f;
        SFXManager.Instance.CreateSound(
            this.transform.position, clip, AnimationSoundVolume);
    }

    #region Scale Effects???
    private IEnumerator ScaleCharacter(Vector3 newScale, float speed)
    {
        // Lerps local scale from its starting value to newScale. speed is a duration in seconds,
        // not a rate.
        Vector3 currentScale = transform.localScale;

        float timer = 0;

        while (timer < speed)
        {
            timer += Time.deltaTime;

            transform.localScale = Vector3.Lerp(currentScale, newScale, timer / speed);

            yield return new WaitForEndOfFrame();
        }
    }

    private IEnumerator PopScale(Vector3 newScale, float speed)
    {
        Vector3 currentScale = transform.localScale;

        // Scales to newScale and back, taking speed seconds for each leg. Yielding a nested
        // IEnumerator runs it inside this coroutine.
        yield return this.ScaleCharacter(newScale, speed);
        yield return this.ScaleCharacter(currentScale, speed);
    }
    #endregion

    public void QuickStutter()
    {
        if (m_bodyParts != null && m_bodyParts.bodyStutter != null)
        {
            m_bodyParts.bodyStutter.QuickStutter();
        }
    }
    public void FocalPop(float newFocal, float time)
    {
        // Only logs, and only for the locally controlled character. No focal change is made.
        if (this.m_base.IsControlledLocally)
            UnityEngine.Debug.Log("Camera focal pop temporarily disabled!");
    }

    public void SetDashTrail()
    {
        // Each parent gets its own trail, parented so it follows that point.
        foreach (var t in this.m_dashTrailParents)
        {
            var trail = FXManager.Instance.SpawnEffect(this.m_dashTrail, t.position, t.rotation);
            trail.parent = t;
        }
    }
    #endregion

    #region Grimm Effects
    public void GrimmDeath()
    {
        this.StartCoroutine(GrimmDeath_Coroutine());
    }
    private IEnumerator GrimmDeath_Coroutine()
    {
        // Each mesh stops casting shadows. Every one of its materials switches to this shader and
        // gets the dissolve texture and an emissive colour.
        const string ExpectedGrimmShaderName = "Shader Forge/Death Clip";
        foreach (var renderer in this.m_meshes)
        {
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            foreach (var material in renderer.materials)
            {
                material.shader = Shader.Find(ExpectedGrimmShaderName);
                material.SetTexture("_DissolveTex", this.m_grimmFadeTexture);
                material.SetColor("_EmissiveColor", new Color(0.5f, 0.3f, 0, 1));
            }
        }
        
        const float ExpectedGrimmMaterialMin = 0f;
        const float ExpectedGrimmMaterialMax = 1f;
        float timer = 0.0f;
        // Opacity falls linearly from 1 to 0 over m_grimmDeathFadeTime, so with 2 s it is 0.5
        // after one second. The timer advances after the yield, so the first frame sets full
        // opacity.
        while (timer < this.m_grimmDeathFadeTime)
        {
            foreach(var renderer in this.m_meshes)
            {
                foreach (var material in renderer.materials)
                {
                    material.SetFloat("_Opacity",
                        Mathf.Lerp(ExpectedGrimmMaterialMax, ExpectedGrimmMaterialMin, timer / this.m_grimmDeathFadeTime));
                }
            }
            yield return new WaitForEndOfFrame();
            timer += Time.deltaTime;
        }
    }
    #endregion
    #region Floating Combat Text FX
    public void CombatText(string text, Color startColor, Color endColor)
    {
        Vector3 showPos = this.m_base.Center();
        // Lifts the text above the collider centre by the controller height times the object's y
        // scale. A CharacterController is required.
        showPos.y += GetComponent<CharacterController>().height * transform.localScale.y;
        FXManager.Instance.CombatText(showPos, text, startColor, endColor);
    }
    #endregion
    #region Sound FX
        #region Char-Relative Private helper methods
    private void CharSourceSound(AudioClip clip,
        float volume = 1.0f)
    {
        // Destroying the previous source cuts off its sound before the new one starts.
        if (this.m_charSource != null)
        {
            Destroy(this.m_charSource);
            this.m_charSource = null;
        }
        this.m_charSource = SFXManager.Instance.CreateSound(
            this.m_base.Center(),
            clip, volume);
        // Parented so the sound follows the character.
        this.m_charSource.transform.parent = this.transform;
    }
    #endregion
    #region CharSource Sounds
    public void DeathSound(float volume = 1.0f)
    {
        Debug.Assert(this.m_soundSet != null);
        if (this.m_soundSet.DeathSound != null)
        {
            CharSourceSound(this.m_soundSet.DeathSound, volume);
        }
    }
    public void HitSound(float volume = 1.0f)
    {
        Debug.Assert(this.m_soundSet != null);
        // Picks a random hit sound. The int overload of Random.Range excludes its upper bound, so
        // every index it returns is valid.
        if (this.m_soundSet.HitSounds.Length > 0)
        {
            CharSourceSound(
                this.m_soundSet.HitSounds[
                    UnityEngine.Random.Range(0, this.m_soundSet.HitSounds.Length)
                ],
                volume);
        }
    }
    public void LightGruntSound(int index, float volume = 1.0f)
    {
        Debug.Assert(this.m_soundSet != null);
        Debug.Assert(this.m_soundSet.GruntSoundsLight.Length > 0);
        // The caller must pass a valid index, because the assert only checks that the array is
        // non-empty.
        CharSourceSound(this.m_soundSet.GruntSoundsLight[index], volume);
    }
    public void HeavyGruntSound(int index, float volume = 1.0f)
    {
        Debug.Assert(this.m_soundSet != null);
        Debug.Assert(this.m_soundSet.GruntSoundsHeavy.Length > 0);
        CharSourceSound(this.m_soundSet.GruntSoundsHeavy[index], volume);
    }
    #endregion
    #endregion

    /// <summary>
    /// Retrieves materials with the matching property.
    /// </summary>
    private IEnumerable<Material> GetMaterialsWithProperty(string property)
    {
        // Lazily walks each renderer's materials. Renderer.materials gives per-renderer instances,
        // so changes affect only this character.
        foreach (var renderer in this.m_meshes)
        {
            foreach (var material in renderer.materials)
            {
                if (material.HasProperty(property))
                {
                    yield return material;
                }
            }
        }
    }
}
