/*
 * Drives one player character: local input for movement, camera, spell casting, energy draining,
 * potions and inventory, plus the Photon RPCs that mirror those actions on other clients. Every
 * MonoBehaviour callback first checks whether this instance is owned locally; remote copies only
 * follow the camera while spectating, receive item-switch, fire and drop RPCs, and forward hit
 * reports to the local player. Per frame, Update runs health checks, input, camera, energy and the
 * UI bars in that order, while FixedUpdate regenerates mana. Casting is started by the animator
 * through AnimCast, so the animation clips decide when spells leave the hand. Defeat drops all
 * items, clears the "remaining" player property and moves to spectator mode before the object is
 * destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Photon.Pun;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PlayerBase : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Anchored UI positions for the selection border, indexed by activeItemNum: entries 0 to 4 are
    /// the five item slots and entry 5 is the builder wand slot, so activeItemNum must stay within
    /// 0..5.
    /// </summary>
    private Vector2[] selectSpots = {new Vector2(-240, 60), new Vector2(-190, 60), new Vector2(-140, 60), new Vector2(-90, 60), new Vector2(-40, 60), new Vector2(-190, 110)};
    [HideInInspector]
    public float speed = 8;
    [HideInInspector]
    public float sprintSpeed = 15;
    [HideInInspector]
    public float jumpSpeed = 10;
    [HideInInspector]
    public float camSpeed = 5;
    [HideInInspector]
    public float gravity = 20;
    /// <summary>
    /// Vertical distance above the player's origin at which the camera pivot is placed each frame.
    /// </summary>
    private float heightOffset = 1;
    /// <summary>
    /// Degrees-per-frame scale for the I/J/K/L keys that steer the camera in place of the mouse.
    /// </summary>
    public float keySensitivity = 0.5f;
    [HideInInspector]
    public bool refreshed = true;
    [HideInInspector]
    public bool spawnDelay = true;
    /// <summary>
    /// Orb projectile scale; ChargeCast grows it while charging and CastSpell, NewActiveItem and
    /// ChargeCast reset it to one.
    /// </summary>
    private Vector3 spellScale = Vector3.one;
    private CharacterController characterController;
    Wand activeWand;

    [HideInInspector]
    public Animator anim;

    Vector3 forwardVelocity = Vector3.zero;
    Vector3 horizontalVelocity = Vector3.zero;
    Vector3 upwardVelocity = Vector3.zero;
    Vector3 moveDirection = Vector3.zero;
    GameObject drainObj;
    GameObject colObj;

    private RoundOverDisplay roundOverDisplay;
    private DefeatedCounterDisplay defeatedCounterDisplay;
    
    [HideInInspector]
    public float spellTravelSpeed = 20;
    [HideInInspector]
    public float drainSpeed = 0.5f;

    [HideInInspector]
    public PotionScript activePotion;

    private CanvasHandler canvasHandler;

    [HideInInspector]
    public ItemUI itemUI;
    [HideInInspector]
    public RectTransform selectBorder;
    [HideInInspector]
    public RectTransform healthBar;
    [HideInInspector]
    public RectTransform manaBar;
    [HideInInspector]
    public RectTransform energyBar;
    public Text healthText;
    public Text manaText;
    public Text energyText;

    [HideInInspector]
    public HitMarker hitMarker;
    [HideInInspector]
    public PauseAndQuit pauseAndQuit;

    float yRot;

    float startSpeed;
    /// <summary>
    /// Frames spent without ground below; a Fall trigger fires only once it exceeds 1, so brief
    /// gaps of a frame or two do not play the fall animation.
    /// </summary>
    int jumpOffset = 0;

    [HideInInspector]
    public Vector3 playerRotation;
    [HideInInspector]
    public Vector3 pivotRotation;

    [HideInInspector]
    public float playerHealth;
    [HideInInspector]
    public float wandMana;
    [HideInInspector]
    public float manaRegenVal;
    [HideInInspector]
    public float buildEnergy;
    [HideInInspector]
    public float refreshRate;
    [HideInInspector]
    public Color energyColor;
    [HideInInspector]
    public Transform camPivot;
    [HideInInspector]
    public GameObject neckPivot;
    [HideInInspector]
    public bool inStorm;
    [HideInInspector]
    public bool sprint;
    [HideInInspector]
    public bool inAir;
    [HideInInspector]
    public bool defeated;
    [HideInInspector]
    public bool jumped;
    [HideInInspector]
    public bool drinking;
    [HideInInspector]
    public bool delayMana;
    [HideInInspector]
    public bool outOfBounds;

    [HideInInspector]
    public List<GameObject> inventory;
    [HideInInspector]
    public GameObject activeItem;
    [HideInInspector]
    public GameObject healthPotion;
    [HideInInspector]
    public GameObject builderWand;
    [HideInInspector]
    public GameObject shieldPotion;
    [HideInInspector]
    public int activeItemNum;
    [HideInInspector]
    public int lastItemNum;

    [HideInInspector]
    public GameObject spellPrefab;
    [HideInInspector]
    public GameObject orb;
    [HideInInspector]
    public GameObject beam;
    [HideInInspector]
    public GameObject scatter;
    [HideInInspector]
    public GameObject burst;
    [HideInInspector]
    public GameObject activeWandObj;
    [HideInInspector]
    public GameObject activePotionObj;
    [HideInInspector]
    public Transform spawnPoint;

    Ray magicRay;
    RaycastHit hit;
    Vector3 magicDir;
    float gScale;
    [HideInInspector]
    public float gainedEnergy;
    [HideInInspector]
    public bool autoFire;
    [HideInInspector]
    public bool charging;
    bool canDrain;
    bool casting;
    bool draining;
    private bool buildMode = false;
    //any public value here needs a [HideInInspector] in front of it

    [HideInInspector]
    public Transform magicSpawn;
    [HideInInspector]
    public Transform rightHand;
    [HideInInspector]
    public Transform leftHand;
    [HideInInspector]
    public LineRenderer energyBeam;
    [HideInInspector]
    public EnergyList buildEnergies;

    /// <summary>
    /// Set by DoDamage; after defeat the spectator camera follows this player before falling back
    /// to any other remote player.
    /// </summary>
    private PlayerBase lastPlayerToDamagePlayer = null;
    private bool spectating = false;

    void Awake() {
        // Both fields are reset explicitly so a respawned instance never starts spectating or
        // credits a stale attacker.
        lastPlayerToDamagePlayer = null;
        spectating = false;
        //-- Photon start --//
        if (photonView && !photonView.IsMine && PhotonNetwork.IsConnected) { // if we're not spawning the local player
            // deactivate camera
            if (transform.childCount > 0) {
                // The last child is disabled on remote copies so only the locally owned player
                // renders through its own camera.
                transform.GetChild(transform.childCount-1).gameObject.SetActive(false);
            }

            // reset inventory
            inventory.Clear();
            // Remote copies keep a one-element inventory holding only the builder wand; SwitchItem
            // relies on this when it picks index 0 for remote players.
            inventory.Add(builderWand);
        } else {
        //-- Photon end --//
        
            //set initial values
            playerHealth = 100;
            // Mana and build energy start empty; mana then fills through HandleMana at
            // manaRegenVal per physics step.
            wandMana = 0;
            buildEnergy = 0;
            startSpeed = speed;
            //set line rendered nodes 
            energyBeam.SetPosition(0, leftHand.transform.position);
            // Both beam ends start at the left hand so the drain beam has zero length until a
            // drain target is hit.
            energyBeam.SetPosition(1, leftHand.transform.position);
            //make sure laser can't start off when spawning
            canDrain = false;

            //set local components
            anim = GetComponent<Animator>();
            characterController = GetComponent<CharacterController>();

            //clear all inventory spots and setup for building
            inventory.Clear();
            // The list is cleared and then replaced, so any Energy entries shared with another
            // reference are dropped from this player's total.
            buildEnergies.list.Clear();
            buildEnergies.list = new List<Energy>();
            if ( !spellPrefab ) {
                // Falls back to the orb prefab so CastSpell always has a prefab before any wand is
                // equipped.
                spellPrefab = orb;
            }
            // Six slots: indices 0 to 4 are the number-key slots and index 5 is reserved for the
            // builder wand, matching selectSpots.
            for ( int i = 0; i < 6; i++ ) {
                inventory.Add(null);
            }
            inventory[5] = builderWand;

            //This section is for setting up the UI to be anchored to this player
            if ( !camPivot ) {
                // The pivot is used as the spell spawn point too, so projectiles leave from the
                // camera pivot rather than the hand.
                camPivot = GameObject.FindGameObjectWithTag("Camera Pivot").transform;
                spawnPoint = camPivot;
                ItemDisplays.itemDisplay.playerBase = this;
            }
            if ( !pauseAndQuit ) {
                pauseAndQuit = GameObject.FindGameObjectWithTag("Pause Menu").GetComponent<PauseAndQuit>();
            }
            if ( !selectBorder ) {
                selectBorder = GameObject.FindGameObjectWithTag("Selection Border").GetComponent<RectTransform>();
            }
            if ( !healthBar ) {
                healthBar = GameObject.FindGameObjectWithTag("Health Bar").GetComponent<RectTransform>();
            }
            if ( !manaBar ) {
                manaBar = GameObject.FindGameObjectWithTag("Mana Bar").GetComponent<RectTransform>();
            }
            if ( !energyBar ) {
                energyBar = GameObject.FindGameObjectWithTag("Energy Bar").GetComponent<RectTransform>();
            }
            if ( !healthText ) {
                healthText = GameObject.FindGameObjectWithTag("Health Text").GetComponent<Text>();
            }
            if ( !manaText ) {
                manaText = GameObject.FindGameObjectWithTag("Mana Text").GetComponent<Text>();
            }
            if ( !energyText ) {
                energyText = GameObject.FindGameObjectWithTag("Energy Text").GetComponent<Text>();
            }
            if ( !itemUI ) {
                itemUI = GameObject.FindGameObjectWithTag("Item UI").GetComponent<ItemUI>();
            }
            if ( !hitMarker ) {
                hitMarker = GameObject.FindGameObjectWithTag("HitMarker").GetComponent<HitMarker>();
            }
            if ( !canvasHandler ) {
                // Round-over, defeat counter and canvas components are only looked up when a Game
                // Manager exists; otherwise they stay null and every later use checks them first.
                GameObject gameManager = GameObject.FindGameObjectWithTag("Game Manager");
                if ( gameManager ) {
                    canvasHandler = gameManager.GetComponent<CanvasHandler>();
                    if ( !roundOverDisplay ) {
                        roundOverDisplay = gameManager.GetComponent<RoundOverDisplay>();
                    }
                    if ( !defeatedCounterDisplay ) {
                        defeatedCounterDisplay = gameManager.GetComponent<DefeatedCounterDisplay>();
                    }
                }
            }

            // Photon start: (Notify the game manager that this player's ready)
            if (PhotonNetwork.IsConnected) {
                // Marks the local player as still in the round; Defeated later sets the same key
                // to false.
                Hashtable customPlayerProperties = new Hashtable() {
                    { "remaining", true }
                };
                PhotonNetwork.LocalPlayer.SetCustomProperties(customPlayerProperties);
            }
            // Photon End //
        }
    }

    // Uses FixedUpdate for mana refresh rate because GetKey s require Update, not FixedUpdate
    void FixedUpdate() {
        //-- Photon start --//
        if (photonView && !photonView.IsMine && PhotonNetwork.IsConnected) {
            // Only the owning client regenerates mana, so remote copies never change their own
            // wandMana.
            return;
        }
        //-- Photon end --//
        HandleMana();
    }

    // Update is called once per frame
    void Update()
    {
        AdjustedMouse();
        
        //-- Photon start //
        if (photonView && !photonView.IsMine && PhotonNetwork.IsConnected) {
            if (spectating) {
                // Remote copies only move the camera pivot while this player is the spectated one,
                // and skip all input and UI updates.
                HandleCamPivot();
            }
            return;
        }
        //-- Photon end //

        CheckHealth();
        // Order matters: health is clamped and defeat checked before input, and the camera is
        // moved after input so rotations read this frame's pivot.
        CheckInput();
        HandleCamPivot();
        HandleEnergy();
        AdjustBars();

        //this little guy changes the border around the items
        selectBorder.anchoredPosition = selectSpots[activeItemNum];

        //Build Wand Animations
        BuildWandRandomizer.isActive = builderWand.GetComponent<MeshRenderer>().enabled;

        //special animation bools for shooting
        if (activeItem != null && !activeItem.GetComponent<PotionScript>())
        {
            // Layer 1 is the wand-holding layer; it is on for any held item that is not a potion,
            // and off for potions or an empty hand.
            anim.SetLayerWeight(1, 1);
        }
        else
        {
            anim.SetLayerWeight(1, 0);
        }

    }

    void CheckHealth() {
        // Caps healing (for example from DrankPotion) at 100; anything at or below zero triggers
        // Defeated every frame, which returns early after the first call.
        if ( playerHealth > 100 ) { playerHealth = 100; }
        if ( playerHealth <= 0 ) { Defeated(); }
    }

    void CheckInput() {
        if ( Input.GetMouseButtonDown(0) ) {
            // A left click re-locks and hides the cursor only when the round is still running and
            // the pause menu is not open.
            if ( !roundOverDisplay || !roundOverDisplay.IsRoundOver() ) {
                if ( !pauseAndQuit || !pauseAndQuit.paused ) {
                    //this locks the camera back to the center of the screen when the game's back in focus
                    Cursor.visible = false;
                    Cursor.lockState = CursorLockMode.Locked;
                }
            }
        }
        // Escape, the map and the emote wheel each free the cursor; this runs before the defeated
        // check so a defeated player can still release the mouse.
        if(Input.GetKeyDown(KeyCode.Escape) || MapScript.toggleMap || AnimationWheel.toggleWheel)
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
        if ( defeated ) { return; }

        // While the emote wheel is open, movement and casting are replaced by ResetInputsAndAnims,
        // which still applies gravity.
        if (!AnimationWheel.toggleWheel)
        {
            MovementInput();
            // Casting and item switching are blocked while the drink animation runs; DrankPotion
            // clears drinking when it ends.
            if (!drinking)
            {
                MagicInput();
                InventoryInput();
            }
            PotionAnimation();
        }
        else
        {
            Debug.Log("disone");
            ResetInputsAndAnims();
        }

        playerRotation.y = camPivot.eulerAngles.y;

        // A Lerp with t of 1 returns playerRotation itself, so the body snaps to the camera
        // pivot's yaw each frame unless the wheel or an emote is active, in which case the current
        // rotation is kept.
        transform.eulerAngles = AnimationWheel.toggleWheel || AnimationWheel.emoteActive ? transform.eulerAngles : Vector3.Lerp(transform.eulerAngles, playerRotation, 1);
        neckPivot.transform.eulerAngles = transform.eulerAngles;

        energyBeam.SetPosition(0, leftHand.transform.position);
        // When not draining, the far end of the beam is pulled back onto the hand so the beam
        // collapses to nothing.
        if ( !canDrain ) { energyBeam.SetPosition(1, leftHand.transform.position); }

        // Ray through the screen centre; CastSpell takes its direction and EnergyDrain uses it to
        // pick a drain target.
        magicRay = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
    }

    /// <summary>
    /// Zeroes the movement blend values, hides the potion layer and cancels wand firing, then runs
    /// the same ground and gravity logic as MovementInput without jumping or horizontal motion.
    /// </summary>
    void ResetInputsAndAnims() {
        anim.SetFloat("xDir", 0);
        anim.SetFloat("yDir", 0);
        anim.SetLayerWeight(3, 0);
        
        WandAnimsAndBools(false, false, false);

        //Gravity
        if ( Physics.Raycast(transform.position, Vector3.down, GetComponent<CharacterController>().bounds.extents.y) ) {
            if ( !characterController.isGrounded ) {
                moveDirection.y -= gravity * Time.deltaTime;
            } else {
                if ( inAir ) {
                    inAir = false;
                    anim.SetTrigger("Land");
                    moveDirection.y = 0;
                    jumped = false;
                    jumpOffset = 0;
                }
            }
        } else {
            // Example: leaving a ledge, the first airborne frame sees jumpOffset 0 and the second
            // sees 1, so Fall triggers on the third frame when the check sees 2.
            if ( !jumped && jumpOffset > 1 ) {
                anim.SetTrigger("Fall");
                inAir = true;
                jumped = true;
            }
            jumpOffset++;
            moveDirection.y -= gravity * Time.deltaTime;
        }
        upwardVelocity = transform.up * moveDirection.y;
        // Horizontal components are discarded so only falling or landing moves the player while
        // the wheel is open.
        moveDirection = new Vector3(0, moveDirection.y, 0);
        characterController.Move((upwardVelocity) * Time.deltaTime);
    }

    void MovementInput() {
        // Sprint only lasts while Left Shift is held; speed switches between sprintSpeed (15) and
        // the value captured at startup (8 by default).
        sprint = Input.GetKey(KeyCode.LeftShift) ? true : false;
        speed = sprint ? sprintSpeed : startSpeed;

        // Doubles the animator blend inputs when sprinting, so full forward reads yDir 1 walking
        // and 2 sprinting.
        int mult = sprint ? 2 : 1;

        anim.SetFloat("xDir", Input.GetAxis("Horizontal") * mult);
        anim.SetFloat("yDir", Input.GetAxis("Vertical") * mult);
        
        //Gravity
        if ( Physics.Raycast(transform.position, Vector3.down, GetComponent<CharacterController>().bounds.extents.y) ) {
            if ( !characterController.isGrounded ) {
                moveDirection.y -= gravity * Time.deltaTime;
            } else {
                // Landing clears vertical speed and jump state only once per landing, because
                // inAir is false afterwards.
                if ( inAir ) {
                    inAir = false;
                    anim.SetTrigger("Land");
                    moveDirection.y = 0;
                    jumped = false;
                    jumpOffset = 0;
                }
                // Jumping is only possible when both the ray hits and the controller reports
                // grounded; it sets an upward speed that gravity then reduces each frame.
                if ( Input.GetButton("Jump") ) {
                    inAir = true;
                    anim.SetTrigger("Jump");
                    jumped = true;
                    moveDirection.y = jumpSpeed;
                }
            }
        } else {
            if ( !jumped && jumpOffset > 1 ) {
                anim.SetTrigger("Fall");
                inAir = true;
                jumped = true;
            }
            jumpOffset++;
            moveDirection.y -= gravity * Time.deltaTime;
        }
        // Forward and sideways motion use the player's own axes, which follow the camera yaw set
        // in CheckInput, so W always moves where the camera faces.
        forwardVelocity = Input.GetAxis("Vertical") * transform.forward * speed;
        horizontalVelocity = Input.GetAxis("Horizontal") * transform.right * speed;
        upwardVelocity = transform.up * moveDirection.y;
        moveDirection = new Vector3(Input.GetAxis("Horizontal") * speed, moveDirection.y, Input.GetAxis("Vertical") * speed);
        // All three parts are combined into one Move call, scaled by frame time so speed is in
        // units per second.
        characterController.Move((forwardVelocity + horizontalVelocity + upwardVelocity) * Time.deltaTime);
    }

    //Handles inputs of spell casting
    void MagicInput() {
        // Drain input is handled before firing so that canDrain is already current when the fire
        // checks below read it.
        EnergyDrain();

        if ( activeWandObj ) {
            // The active wand is read from the equipped object every frame, and the spell prefab
            // follows its type, so switching wands changes the projectile immediately.
            activeWand = activeWandObj.GetComponent<WandScript>().wand;
            SetActiveWandSpell(activeWand.type);
            if ( Input.GetButtonDown("Fire1") || Input.GetKeyDown(KeyCode.H) ) {
                // Firing needs positive mana and no active drain; the chosen subtype only sets
                // animator state, and the actual cast happens when the animation calls AnimCast.
                if ( wandMana > 0 && !canDrain ) {
                    if( activeWand.subType == WandSubType.Auto) {
                        // Auto and charged modes are not restarted while already running, so
                        // holding the button does not retrigger LeftClick.
                        if ( !autoFire ) { WandAnimsAndBools(true  , false, true); }
                    }
                    else if ( activeWand.subType == WandSubType.Charged) {
                        if ( !charging ) { WandAnimsAndBools(false , true , true); }
                    }
                    else {
                        WandAnimsAndBools(false, false, true);
                    }
                }
            }
            if ( Input.GetButtonUp("Fire1") || Input.GetKeyUp(KeyCode.H)) {
                // Releasing the button clears autoFire and charging, which ends the AutoCast and
                // ChargeCast loops.
                WandAnimsAndBools(false, false, false);
            }
        } else {
            activeWand = null;
        }
    }
    void PotionAnimation() {
        if ( activePotionObj ) {
            if ( Input.GetButtonDown("Fire1") || Input.GetKeyDown(KeyCode.H) ) {
                if ( !drinking ) {
                    // One potion is removed from the stack as soon as drinking starts; its effect
                    // is applied later by DrankPotion when the animation ends.
                    activePotion.stackNumber--;
                    ItemDisplays.itemDisplay.UpdateAmount(activePotion);
                    activePotionObj.SetActive(true);

                    drinking = true;
                    // Layer 3 is the drinking layer; it is switched back off in DrankPotion or
                    // ResetInputsAndAnims.
                    anim.SetLayerWeight(3, 1);
                    anim.SetTrigger("Drink");
                }
            }
        }
    }
    //Called when animation finishes
    public void DrankPotion() {
        activePotionObj.SetActive(false);
        // The potion's value is added directly; if this goes above 100, CheckHealth clamps it on
        // the next frame.
        playerHealth += activePotion.potion.value;
        anim.SetLayerWeight(3, 0);
        // An emptied stack is dropped and destroyed; with Photon only the master client issues the
        // networked destroy, other cases use a local Destroy.
        if ( activePotion.stackNumber <= 0 ) {
            DropItem (activePotion.gameObject);
            if ( PhotonNetwork.IsConnected && PhotonNetwork.IsMasterClient ) {
                PhotonNetwork.Destroy(activePotion.gameObject);
            } else {
                Destroy(activePotion.gameObject);
            }
        }
        drinking = false;
    }
    public void UpdatePotionVals() {
    }
    //Switches to the correct spell type for the object requested
    void SetActiveWandSpell(WandType type) {
        spellPrefab = GetSpellPrefab(type);
    }

    /// <summary>
    /// Maps a wand type to its projectile prefab; an unknown type yields null, which makes later
    /// instantiation fail.
    /// </summary>
    private GameObject GetSpellPrefab(WandType type) {
        switch (type) {
            case WandType.Beam: return beam;
            case WandType.Scatter: return scatter;
            case WandType.Orb: return orb;
            case WandType.Burst: return burst;
            default: return null;
        }
    }

    /// <summary>
    /// Keeps the autoFire and charging fields in step with the animator bools of the same meaning,
    /// optionally firing the LeftClick trigger.
    /// </summary>
    void WandAnimsAndBools(bool auto, bool charge, bool trigger) {
        autoFire = auto;
        charging = charge;

        anim.SetBool("Auto", auto);
        anim.SetBool("Charged", charge);
        if (trigger) { anim.SetTrigger("LeftClick"); }
    }

    //This is called by the animator to cast the spell at a certain time during the animation
    //This is also called each frame the animator plays in auto mode, so that needs checking first
    public void AnimCast() {
        //-- Photon start --//
        if (photonView && !photonView.IsMine && PhotonNetwork.IsConnected) {
            return; //this client isn't the owner of this player instance
        }
        //-- Photon end --//

        if ( activeWand == null ) {
            // Returns early when no wand is equipped, for example if the item was switched away
            // during the animation.
            return;
        }
        // If a drain started mid-animation, no spell is cast and the firing state is cleared
        // instead.
        if(!canDrain) {
            if ( activeWand.subType == WandSubType.Single ) { // if we're firing a single projectile
                StartCoroutine(CastSpell(activeWand));
                if ( !delayMana ) {
                    // Only one mana delay runs at a time; it pauses regeneration for 0.25 s after
                    // a single shot.
                    StartCoroutine(DelayMana());
                }
            } else {
                if ( activeWand.subType == WandSubType.Auto ) { // if we're firing a ton of projectile
                    // The casting flag prevents the per-frame animator calls in auto mode from
                    // starting several AutoCast loops at once.
                    if ( !casting ) { StartCoroutine(AutoCast(activeWand)); }
                } else { // if we're charging up projectiles
                    StartCoroutine(ChargeCast(activeWand));
                }
            }
        } else {
            WandAnimsAndBools(false, false, false);
        }
    }

    /// <summary>
    /// While delayMana is true, HandleMana skips regeneration; it is not used to pause any other
    /// step.
    /// </summary>
    IEnumerator DelayMana() {
        delayMana = true;
        yield return new WaitForSeconds(0.25f);
        delayMana = false;
        yield return null;
    }

    /// <summary>
    /// Fires once immediately and then every 0.25 s while autoFire stays on and mana is positive;
    /// each CastSpell costs one mana per projectile.
    /// </summary>
    IEnumerator AutoCast(Wand wand) {
        casting = true;
        StartCoroutine(CastSpell(wand));
        while ( autoFire && wandMana > 0 ) {
            yield return new WaitForSeconds(.25f);
            StartCoroutine(CastSpell(wand));
        }
        casting = false;
        yield return null;
    }

    /// <summary>
    /// Called both when charging starts and when it is released; with charging false, the stored
    /// charge is fired at once, otherwise the loop builds charge until release.
    /// </summary>
    IEnumerator ChargeCast(Wand wand) {
        float chargeTime = 0;
        if ( !charging ) {
            StartCoroutine(CastSpell(wand));
        }
        // Damage, speed and scale are reset before charging so each charge starts from the wand's
        // base values.
        spellScale = Vector3.one;
        wand.damage = wand.baseDamage;
        wand.spellSpeed = wand.baseSpeed;
        while ( charging ) {
            if ( wandMana <= 0 ) {
                WandAnimsAndBools(false, false, false);
                break;
            }
            yield return new WaitForSeconds(0.01f);
            // Each tick of about 0.01 s costs 0.1 mana, so one second of charging drains roughly
            // 10 mana.
            wandMana -= 0.1f;
            chargeTime += 1;
            // Every 10 ticks (about 0.1 s): damage rises by 1 up to maxDamage, and orbs also grow
            // by 0.1 per axis. Example: base damage 5, max 8, three steps later damage is 8 and
            // scale 1.3.
            if ( chargeTime == 10 ) {
                if ( wand.damage < wand.maxDamage ) {
                    wand.damage++;
                    if ( wand.type == WandType.Orb ) {
                        spellScale += new Vector3(0.1f, 0.1f, 0.1f);
                    }
                }
                // Charged orbs slow down toward minSpeed by 0.5 per step, while other charged
                // types speed up toward maxSpeed.
                if ( wand.type == WandType.Orb ) {
                    if ( wand.spellSpeed > wand.minSpeed ) {
                        wand.spellSpeed -= 0.5f;
                    } else {
                        wand.spellSpeed = wand.minSpeed;
                    }
                } else {
                    if ( wand.spellSpeed < wand.maxSpeed ) {
                        wand.spellSpeed += 0.5f;
                    } else {
                        wand.spellSpeed = wand.maxSpeed;
                    }
                }

                chargeTime = 0;
            }
        }
        yield return null;
    }

    /// <summary>
    /// Spawns wand.spellNum projectiles aimed along the camera ray, gives each a velocity, damage
    /// and a new projectile ID, spends one mana per projectile, and tells other clients how to copy
    /// the shot.
    /// </summary>
    IEnumerator CastSpell(Wand wand) {
        magicDir = magicRay.direction;
        // Rotation that turns the prefab's forward axis onto the aim direction, reused for every
        // projectile of this cast.
        Quaternion rot = Quaternion.FromToRotation(spellPrefab.transform.forward, magicDir);
        Vector3 castPoint = spawnPoint.position;

        // Per-projectile offsets and IDs are recorded so the batch RPCs after the loop can rebuild
        // the same shots on other clients.
        float[] xRotations = new float[wand.spellNum];
        float[] yRotations = new float[wand.spellNum];
        int[] projectileIDs = new int[wand.spellNum];
        for (int i = 0; i < wand.spellNum; i++) {
            if (wand.type == WandType.Scatter) { // if it's a scatterer, add some wobble to it
                xRotations[i] = Random.Range(-0.05f, 0.05f);
                yRotations[i] = Random.Range(-0.05f, 0.05f);
                // Scatter offsets are added straight to the quaternion components and accumulate
                // across the loop, so each later projectile includes all earlier offsets;
                // FireScatter applies the same sums so remote copies match.
                rot.x += xRotations[i];
                rot.y += yRotations[i];
            }

            GameObject spell = Instantiate(spellPrefab, castPoint, rot);

            if ( wand.type == WandType.Orb ) { spell.transform.localScale = spellScale; }

            spell.GetComponent<Rigidbody>().velocity = spell.transform.forward * wand.spellSpeed;
            Projectile projectile = spell.GetComponent<Projectile>();
            projectile.SetDamage(wand.damage);
            // Each projectile gets a fresh ID that is shared with the RPCs, so hits reported later
            // through ProjectileHit can name the same projectile on every client.
            int projectileID = Projectile.GetNextAvailableProjectileID();
            projectile.SetProjectileID(projectileID);

            //-- Photon start --//
            if (photonView && PhotonNetwork.IsConnected) {
                // The owner view ID lets hit handling credit this player as the attacker.
                projectile.SetOwnerViewID(photonView.ViewID);
            }
            //-- Photon end --//

            wandMana--; //change if needed, this seems easier

            //dumb coroutine that destroys the spell after 2 seconds if it doesnt collide with any other object
            StartCoroutine(DestroyProjectile(spell));

            if ( wand.type == WandType.Burst ) { // if it's a burst, they should fire faster
                // Burst shots are spaced 0.05 s apart; FireRemoteBurst uses the same spacing on
                // other clients.
                yield return new WaitForSeconds(0.05f);
            }

            //-- Photon start --//
            if (photonView && PhotonNetwork.IsConnected && (wand.type != WandType.Scatter) && (wand.type != WandType.Burst)) { // if this is an online game and the projectile isn't a scatterer or burst
                PhotonDebugger.IncrementNumberOfMessages("fire"); // photon debugger
                photonView.RPC("FireProjectile", RpcTarget.Others, photonView.ViewID, wand.type, spellPrefab.transform.forward, castPoint, magicDir, spellScale, spell.transform.forward * wand.spellSpeed, wand.damage, projectileID);
            }
            //-- Photon end --//

            projectileIDs[i] = projectileID;
        }

        //-- Photon start --//
        if (photonView && PhotonNetwork.IsConnected) { // if this is an online game...
            if (wand.type == WandType.Scatter) { // ...and it's a scatterer
                PhotonDebugger.IncrementNumberOfMessages("fire"); // photon debugger
                photonView.RPC("FireScatter", RpcTarget.Others, photonView.ViewID, wand.type, spellPrefab.transform.forward, castPoint, magicDir, spellScale, wand.spellSpeed, wand.damage, wand.spellNum, xRotations, yRotations, projectileIDs);
            } else if (wand.type == WandType.Burst) { // ...or it's a burst
                PhotonDebugger.IncrementNumberOfMessages("fire"); // photon debugger
                photonView.RPC("FireBurst", RpcTarget.Others, photonView.ViewID, wand.type, spellPrefab.transform.forward, castPoint, magicDir, spellScale, wand.spellSpeed, wand.damage, wand.spellNum, projectileIDs);
            }
        }
        //-- Photon end --//

        //reset spell once we're out
        wand.damage = wand.baseDamage;
        wand.spellSpeed = wand.baseSpeed;
        spellScale = Vector3.one;
    }

    /* -- Photon start -- */

    [PunRPC]
    public void FireProjectile(int ownerViewID, int spellType, Vector3 fwd, Vector3 pos, Vector3 dir, Vector3 scl,
        Vector3 vel, float dmg, int projectileID) {
        // The type arrives as an int over the network and is cast back to the wand type to pick
        // the prefab.
        WandType projectileType = (WandType) spellType;

        // Rebuilds the caster's aim rotation from the sent prefab forward and aim direction
        // instead of sending the rotation itself.
        Quaternion rot = Quaternion.FromToRotation(fwd, dir);
        GameObject spell = Instantiate(GetSpellPrefab(projectileType), pos, rot);

        // scale and velocity
        if (projectileType == WandType.Orb) {
            spell.transform.localScale = scl;
        }
        // The caster's velocity is applied unchanged so the copy follows the same path as the
        // original.
        spell.GetComponent<Rigidbody>().velocity = vel;

        // set projectile owner, damage and ID
        Projectile projectile = spell.GetComponent<Projectile>();
        projectile.SetDamage(dmg);
        projectile.SetProjectileID(projectileID);
        projectile.SetOwnerViewID(ownerViewID);

        StartCoroutine(DestroyProjectile(spell));
    }

    [PunRPC]
    public void FireScatter(int ownerViewID, int spellType, Vector3 fwd, Vector3 pos, Vector3 dir, Vector3 scl, float speed,
        float dmg, int projectileCount, float[] xRotations, float[] yRotations, int[] projectileIDs) {
        WandType projectileType = (WandType) spellType;

        GameObject spellPrefab = GetSpellPrefab(projectileType);
        Quaternion rot = Quaternion.FromToRotation(fwd, dir);
        // Uses the caster's recorded offsets in the same order, so the cumulative rotation
        // reproduces each scatter projectile's direction.
        for (int i = 0; i < projectileCount; i++) {
            if (projectileType == WandType.Scatter) { // rotate rotation for scatter projectiles
                rot.x += xRotations[i];
                rot.y += yRotations[i];
            }

            GameObject spell = Instantiate(spellPrefab, pos, rot);
            spell.GetComponent<Rigidbody>().velocity = spell.transform.forward * speed;

            Projectile projectile = spell.GetComponent<Projectile>();
            projectile.SetDamage(dmg);
            projectile.SetProjectileID(projectileIDs[i]);
            projectile.SetOwnerViewID(ownerViewID);

            StartCoroutine(DestroyProjectile(spell));
        }
    }

    [PunRPC]
    public void FireBurst(int ownerViewID, int spellType, Vector3 fwd, Vector3 pos, Vector3 dir, Vector3 scl, float speed,
        float dmg, int projectileCount, int[] projectileIDs) {
        // RPC handlers cannot wait, so the staggered burst is run in a coroutine.
        StartCoroutine(FireRemoteBurst(ownerViewID, spellType, fwd, pos, dir, scl, speed, dmg, projectileCount, projectileIDs));
    }

    IEnumerator FireRemoteBurst(int ownerViewID, int spellType, Vector3 fwd, Vector3 pos, Vector3 dir, Vector3 scl, float speed,
        float dmg, int projectileCount, int[] projectileIDs) {
        WandType projectileType = (WandType) spellType;

        GameObject spellPrefab = GetSpellPrefab(projectileType);
        Quaternion rot = Quaternion.FromToRotation(fwd, dir);
        for (int i = 0; i < projectileCount; i++) {
            GameObject spell = Instantiate(spellPrefab, pos, rot);
            spell.GetComponent<Rigidbody>().velocity = spell.transform.forward * speed;
            
            Projectile projectile = spell.GetComponent<Projectile>();
            projectile.SetDamage(dmg);
            projectile.SetProjectileID(projectileIDs[i]);
            projectile.SetOwnerViewID(ownerViewID);

            StartCoroutine(DestroyProjectile(spell));
        
            yield return new WaitForSeconds(0.05f);
        }
    }
    /* -- Photon end -- */

    void EnergyDrain() {
        // A new drain starts only on press, when the centre ray hits an object with a drainable
        // MaterialDrainValue within 40 units and build energy is below the 500 cap.
        if ( Input.GetButtonDown("Fire2") || Input.GetKeyDown(KeyCode.U) ) {
            if ( Physics.Raycast(magicRay, out hit) ) { 
                if ( hit.collider != null && CheckForDrainScript(hit.collider.gameObject) ) {
                    if ( hit.distance <= 40 && buildEnergy < 500 ) {
                        colObj = hit.collider.gameObject;
                        canDrain = true;
                        anim.SetLayerWeight(2, 1);
                        anim.SetTrigger("RightClick");
                        anim.SetBool("Drain", true);
                    }
                }
            }
        }
        if ( Input.GetButton("Fire2") || Input.GetKey(KeyCode.U) ) {
            if ( canDrain ) {
                if (Physics.Raycast(magicRay, out hit)) {
                    // Holding keeps draining only while the ray stays on the same collider within
                    // 40 units; losing it, or DrainColor returning false, ends the drain.
                    if ( hit.collider.gameObject == colObj ) {
                        if ( hit.distance <= 40 ) {
                            energyBeam.SetPosition(1, hit.point);
                            draining = true;
                            if ( !drainObj.GetComponent<MaterialDrainValue>().DrainColor(this)) { StopDrain(); }
                        } else { StopDrain(); }
                    } else { StopDrain(); }
                } else { StopDrain(); }
            }
        }
        else if ( Input.GetButtonUp("Fire2") || Input.GetKeyUp(KeyCode.U)) {
            if ( canDrain ) {
                // Release only clears the animator bool; the next frame, with neither held nor
                // released, the final branch calls StopDrain because draining is still true.
                anim.SetBool("Drain", false);
            }
        } else {
            if ( draining ) {
                StopDrain();
                draining = false;
            }
        }
    }

    /// <summary>
    /// Walks up the parent chain until an object with MaterialDrainValue is found and stores it in
    /// drainObj when its gScale is below 1. A found component with gScale at 1 or more stops the
    /// search and returns false.
    /// </summary>
    bool CheckForDrainScript(GameObject obj) {
        if ( obj.GetComponent<MaterialDrainValue>() ) {
            if ( obj.GetComponent<MaterialDrainValue>().gScale < 1) {
                drainObj = obj;
                return true;
            }
        } else if ( obj.transform.parent ) {
            return CheckForDrainScript(obj.transform.parent.gameObject);
        }
        drainObj = null;
        return false;
    }

    public void StopDrain() {
        // Remote copies never finish a drain, so energy is only collected by the owning client.
        if ( photonView && PhotonNetwork.IsConnected && !photonView.IsMine ) {
            return;
        }
        // Hands the collected energy over before the reference is cleared, then HandleEnergy
        // recomputes the capped total.
        if ( drainObj ) { drainObj.GetComponent<MaterialDrainValue>().GetEnergy(this); }
        canDrain = false;
        drainSpeed = 0;
        drainObj = null;
        colObj = null;
        HandleEnergy();
        StartCoroutine(DrainBeGone());
    }

    //to disappear from the materialdrain coroutine
    IEnumerator DrainBeGone() {
        float t = 0;
        float lr = 1;
        // Fades the drain animation layer from 1 to 0 over about a third of a second, stopping
        // early if a new drain begins.
        while (t < 1 && !canDrain) {
            t += Time.deltaTime * 3;
            lr = Mathf.Lerp(1, 0, t);
            anim.SetLayerWeight(2, lr);
            yield return null;
        }
        yield return null;
    }

    void InventoryInput() {
        bool changeType = true;
        
        // Only reacts to frames with a key press or scroll; Q toggles build mode, any other key or
        // scroll selects a slot.
        if(Input.anyKeyDown || Input.GetAxisRaw("Mouse ScrollWheel") != 0) {
            if ( !Input.GetKeyDown(KeyCode.Q) ) {
                AnimationWheel.emoteActive = false;

                //These check for the key presses for swapping items
                if ( buildMode ) {
                    // In build mode the number keys and scroll are ignored, so only Q can leave
                    // the builder wand.
                    changeType = false;
                } else {
                    if ( Input.GetKeyDown(KeyCode.Alpha1) ) { activeItemNum = 0;
                    } else if ( Input.GetKeyDown(KeyCode.Alpha2) ) { activeItemNum = 1;
                    } else if ( Input.GetKeyDown(KeyCode.Alpha3) ) { activeItemNum = 2;
                    } else if ( Input.GetKeyDown(KeyCode.Alpha4) ) { activeItemNum = 3;
                    } else if ( Input.GetKeyDown(KeyCode.Alpha5) ) { activeItemNum = 4;
                    } else if ( Input.GetAxisRaw("Mouse ScrollWheel") < 0 ) {
                        // Scrolling wraps through slots 0 to 4 only; the builder slot 5 is reached
                        // only through Q.
                        if ( activeItemNum == 4 ) { activeItemNum = 0; }
                        else { activeItemNum += 1; }
                    } else if ( Input.GetAxisRaw("Mouse ScrollWheel") > 0 ) {
                        if ( activeItemNum == 0 ) { activeItemNum = 4; }
                        else { activeItemNum -= 1; }
                    }
                    // Selecting the slot already held does not re-equip it, which avoids
                    // cancelling a charge for nothing.
                    if ( lastItemNum == activeItemNum) { 
                        changeType = false;
                        
                    }
                    lastItemNum = activeItemNum;
                }
                
            } else {
                AnimationWheel.emoteActive = false;
                buildMode = !buildMode;
                // Q swaps between slot 5 and the last normal slot; lastItemNum is not updated
                // here, so leaving build mode returns to the slot held before.
                if ( activeItemNum == 5) { 
                    activeItemNum = lastItemNum;
                } else {
                    activeItemNum = 5;
                }
            }
        } else {
            changeType = false;
        }
        if(changeType) {
            NewActiveItem (inventory [activeItemNum]);
            SetActiveItem();
        }
        //If you press the drop button and have an active item, drop it, unless it's the builder wand!
        if (Input.GetKeyDown(KeyCode.F) && activeItem != null && activeItemNum != 5) {
            DropItem(activeItem);
        }
    }

    //Tells the other clients which item this player is now holding
    private void SetActiveItem() {
        // Buffered RPC so players joining later also see the held item; -2 stands for the builder
        // wand and -1 for an empty hand, and SwitchItem decodes both.
        if ( photonView && PhotonNetwork.IsConnected ) {
            if ( inventory[activeItemNum] && inventory[activeItemNum].GetPhotonView() ) {
                PhotonDebugger.IncrementNumberOfMessages("switch"); // photon debugger
                photonView.RPC("SwitchItem", RpcTarget.OthersBuffered, photonView.ViewID, inventory[activeItemNum].GetPhotonView().ViewID);
            } else if ( inventory[activeItemNum] == builderWand ) {
                PhotonDebugger.IncrementNumberOfMessages("switch"); // photon debugger
                photonView.RPC("SwitchItem", RpcTarget.OthersBuffered, photonView.ViewID, -2);
            } else if ( inventory[activeItemNum] == null ) {
                PhotonDebugger.IncrementNumberOfMessages("switch"); // photon debugger
                photonView.RPC("SwitchItem", RpcTarget.OthersBuffered, photonView.ViewID, -1);
            }
        }
    }

    /// <summary>
    /// Hides or deactivates the previous item and shows the new one. The builder wand is shown
    /// through its MeshRenderer and potions are left active, so only other items are toggled with
    /// SetActive.
    /// </summary>
    private void NewActiveItem( GameObject item ) {
        // Switching items mid-charge or mid-auto cancels the firing animation and resets orb
        // scale.
        if ( autoFire || charging ) { anim.SetTrigger("Cancel"); autoFire = false; charging = false; spellScale = Vector3.one; }
        if ( activeItem != null ) {
            //Stop fire particles from showing up
            if ( activeItem.tag != "Builder Wand" ) {
                activeItem.GetComponent<ItemScript>().isActive = false;
            }
            if (activeItem.tag != "Potion" && activeItem.tag != "Builder Wand") {
                activeItem.SetActive(false);
            }

            if ( activeItem.tag == "Builder Wand" ) {
                activeItem.GetComponent<MeshRenderer>().enabled = false;
            }

            if ( item ) {
                // A stale potion or wand reference is cleared when moving between the two kinds,
                // so firing and drinking only act on what is held.
                if ( activeItem.tag == "Potion" && item.tag == "Wand" ) {
                    activePotionObj = null;
                }
                if ( activeItem.tag == "Wand" && item.tag == "Potion" ) {
                    activeWandObj = null;
                }
            }
        }
        activeItem = item;
        if ( activeItem != null ) {
            if (activeItem.tag != "Potion" && activeItem.tag != "Builder Wand") {
                activeItem.SetActive(true);
            }
            if (activeItem.tag != "Builder Wand") {
                activeItem.GetComponent<ItemScript>().isActive = true;
            } 
            // Holding the builder wand clears both wand and potion references, so neither casting
            // nor drinking works in build mode.
            if ( activeItem.tag == "Builder Wand" ) { // if switched to builder wand
                activeItem.GetComponent<MeshRenderer>().enabled = true;
                activeWandObj = null;
                activePotionObj = null;
            }
        }
        else { 
            activeWandObj = null;
            activePotionObj = null;
        }
    }

    /// <summary>
    /// Runs each physics step. Full mana is clamped to 100; below zero, RefreshMana locks mana at
    /// zero for refreshRate seconds; otherwise it rises by manaRegenVal unless firing, charging or
    /// delayed after a shot.
    /// </summary>
    void HandleMana() {
        if(refreshed) {
            if ( wandMana >= 100 ) { wandMana = 100; }
            else if ( wandMana < 0 ) { StartCoroutine(RefreshMana()); }
            else if ( !charging && !autoFire && !delayMana) { // if not currently charging and not currently firing and mana doesn't need to be delayed
                wandMana += manaRegenVal;
            }
        }
    }

    void HandleEnergy() {
        // Build energy is always recomputed from the energy list and clamped to 0..500.
        buildEnergy = buildEnergies.TotalEnergy();
        if ( buildEnergy >= 500 ) { buildEnergy = 500; }
        else if ( buildEnergy < 0 ) { buildEnergy = 0; }
    }

    /// <summary>
    /// Returns pitch change in x and yaw change in y: I/K and mouse Y tilt, J/L and mouse X turn.
    /// Mouse Y is subtracted so moving the mouse up lowers the pitch angle.
    /// </summary>
    Vector2 AdjustedMouse() {
        float newX = 0;
        float newY = 0;
        if(Input.GetKey(KeyCode.I)) { //up
            newX -= 1 * keySensitivity;
        }
        if(Input.GetKey(KeyCode.K)) { //down
            newX += 1 * keySensitivity;
        }
        if(Input.GetKey(KeyCode.J)) { //left
            newY -= 1 * keySensitivity;
        }
        if(Input.GetKey(KeyCode.L)) { //right
            newY += 1 * keySensitivity;
        }
        newX -= Input.GetAxis("Mouse Y");
        newY += Input.GetAxis("Mouse X");
        return new Vector2(newX, newY);
    }

    void HandleCamPivot() {
        // If the pivot is missing, it is looked up and the rotation is applied starting next
        // frame.
        if(!camPivot) {
            camPivot = GameObject.FindGameObjectWithTag("Camera Pivot").transform;
            return;
        }
        camPivot.position = new Vector3(transform.position.x, transform.position.y + heightOffset, transform.position.z);
        // AdjustedMouse is called twice and both calls read the same frame's input, so x and y
        // stay consistent.
        pivotRotation += new Vector3(AdjustedMouse().x * camSpeed, AdjustedMouse().y * camSpeed, 0);

        // Pitch is clamped to -65..35 degrees; yaw is unlimited.
        if(pivotRotation.x > 35) {
            pivotRotation.x = 35;
        }
        else if(pivotRotation.x < -65) {
            pivotRotation.x = -65;
        }
        camPivot.eulerAngles = pivotRotation;
    }

    void AdjustBars() {
        if(healthBar) {
            // Width is 2.5 per point, so 100 health gives a 250-unit bar; text shows the rounded
            // value, with 0 for anything at or below zero.
            healthBar.sizeDelta = new Vector2(2.5f * playerHealth, healthBar.sizeDelta.y);
            string health = (((playerHealth <= 0) ? 0 : Mathf.RoundToInt(playerHealth)).ToString());
            healthText.text = $"{health} / 100";
        }
        if(manaBar) {
            manaBar.sizeDelta = new Vector2(2.5f * wandMana, manaBar.sizeDelta.y);
            string mana = (((wandMana <= 0) ? 0 : Mathf.RoundToInt(wandMana)).ToString());
            manaText.text = $"{mana} / 100";
        }
        if(energyBar) {
            // Energy uses 0.29 per point, so the 500 cap gives a bar about 145 units wide.
            energyBar.sizeDelta = new Vector2(0.29f * buildEnergy, energyBar.sizeDelta.y);
            string energy = (((buildEnergy <= 0) ? 0 : Mathf.RoundToInt(buildEnergy)).ToString());
            energyText.text = $"{energy} / 500";
        }
    }

    /// <summary>
    /// Mana is set to zero and regeneration stops for refreshRate seconds; unscaled time is used,
    /// so pausing by time scale does not shorten the wait.
    /// </summary>
    IEnumerator RefreshMana() {
        wandMana = 0;
        refreshed = false;
        yield return new WaitForSecondsRealtime(refreshRate);
        refreshed = true;
        yield return null;
    }

    private void DropAllItems() {
        // Stops before the last slot, so the builder wand in slot 5 stays; the others are thrown
        // with force 500 in random directions.
        for (int i = 0; i < inventory.Count-1; i++) {
            if (inventory[i]) {
                DropItem( inventory[i], 500f);
            }
        }
    }

    public void DropItem(GameObject item, float forceMagnitude = 0, Vector3 direction = new Vector3()) {
        // While holding the builder wand, build mode is left first and the last normal slot
        // re-equipped; dropping the builder wand itself then drops that re-equipped item, and
        // nothing happens if it is empty.
        if (activeItem == builderWand) {
            buildMode = false;
            activeItemNum = lastItemNum;
            NewActiveItem (inventory [activeItemNum]);
            SetActiveItem();
            if (item == builderWand) { item = activeItem; }
            if (item == null) {
                return;
            }
        }

        if (activeWandObj == item) { activeWandObj = null; }
        activePotionObj = null;

        // Turns the item back into a world pickup: not owned, not active, with its pickup collider
        // enabled and no parent.
        ItemScript script = item.GetComponent<ItemScript>();
        script.pickedUp = false;
        script.isActive = false;
        script.enabled = true;
        script.EnableSphereCollider();
        item.transform.parent = null;
        
        if ( item.gameObject.tag == "Potion" ) {
            item.transform.localScale = Vector3.one;
            item.transform.localEulerAngles = new Vector3(-45f, 0, 0);
            foreach (GameObject bottlePart in item.GetComponent<PotionScript>().potionParts) {
                bottlePart.SetActive(true);
            }
        } else {
            item.transform.localScale = Vector3.one * 2.25f;
            item.transform.localEulerAngles = new Vector3(-130f, 0, 0);
        }
        script.myOwner = null;
        item.SetActive(true);
        // The held slot is emptied in place, keeping the six-slot layout; slot is -1 if the item
        // was not in the inventory.
        int slot = inventory.IndexOf(item);
        if(slot>=0) {
            inventory[slot] = null;
        }
        //This is called here because the tests below were not being done properly
        activeItem = null;

        WandScript wandScript = item.GetComponent<WandScript>();
        PotionScript potionScript = item.GetComponent<PotionScript>();
        if ( wandScript ) { wandScript.HideParticleEffects(); }
        
        //-- Photon start --//
        if (photonView && !photonView.IsMine && PhotonNetwork.IsConnected) {
            // Remote copies keep a compact inventory, so empty entries are removed and no force or
            // network message is sent.
            inventory.RemoveAll(GameObject => GameObject == null);
            return;
        }
        //-- Photon end --//

        PhotonView view;
        if (item.GetComponent<PhotonView>()) {
            view = item.GetComponent<PhotonView>();
            Vector3 newDirection = direction;
            if (forceMagnitude > 0) {
                // With force but no direction, a random horizontal direction is chosen.
                if (newDirection == Vector3.zero) {
                    newDirection = Quaternion.Euler(0, Random.Range(0, 360), 0) * Vector3.forward;
                }
                
                if ( wandScript ) {
                    wandScript.AddForceToItem(forceMagnitude, newDirection);
                }
                if ( potionScript ) {
                    potionScript.AddForceToItem(forceMagnitude, newDirection);
                }
            }

            //-- Photon start --//
            if (PhotonNetwork.IsConnected && photonView.Owner != null) { // if this is an online game...
                // Stackable items also send their stack count so other clients drop a pile of the
                // right size.
                if (!script.stackable) { // ...and this dropped item isn't stackable
                    PhotonDebugger.IncrementNumberOfMessages("drop item"); // photon debugger
                    view.RPC("DropItem", RpcTarget.OthersBuffered, photonView.Owner.ActorNumber, view.ViewID, forceMagnitude, newDirection);
                } else { // ... or this dropped item is stackable
                    PhotonDebugger.IncrementNumberOfMessages("drop item stack"); // photon debugger
                    view.RPC("DropItemStack", RpcTarget.OthersBuffered, photonView.Owner.ActorNumber, view.ViewID, 0f, Vector3.zero, script.stackNumber);
                }
            }
            //-- Photon end --//
        }

        ItemDisplays.itemDisplay.RemoveItem(slot);
    }

    void Defeated() {
        // Runs only once per player, since CheckHealth calls it every frame while health is at or
        // below zero.
        if(!defeated) {
            if ( PhotonNetwork.IsConnected ) {
                //Photon set custom property
                Hashtable customPlayerProperties = new Hashtable();
                customPlayerProperties.Add("remaining", false);
                PhotonNetwork.LocalPlayer.SetCustomProperties(customPlayerProperties);
            }
            DropAllItems();
            anim.SetLayerWeight(1, 0);
            anim.SetLayerWeight(2, 0);
            anim.SetTrigger("Defeat");
            defeated = true;

            // -- start photon work --
            StartCoroutine(SwitchToSpectatorMode());
            // -- end photon work --
        }
    }

    private IEnumerator SwitchToSpectatorMode() {
        // A player defeated by damage waits 3 s for the defeat animation; leaving the bounds
        // switches at once.
        if (!outOfBounds) { // if this player died from taking too much damage
            yield return new WaitForSeconds(3f);
        } // else, they left the bounds, so don't delay

        if ( roundOverDisplay && !roundOverDisplay.IsRoundOver()) {
            SpectatorController specController = roundOverDisplay.gameObject.GetComponent<SpectatorController>();

            Transform targetTransform;
            // The attacker who landed the last hit is followed first; without one, any other
            // remote player is chosen.
            if (!lastPlayerToDamagePlayer) {
                targetTransform = GetNewCameraTargetTransform();
            } else {
                targetTransform = lastPlayerToDamagePlayer.transform;
            }

            // in the case that this is the last player in the game, destroy the player
            if (!targetTransform) { // if there isn't any other player in the game
                if (PhotonNetwork.IsConnected) {
                    PhotonNetwork.Destroy(photonView);
                } else {
                    Destroy(gameObject);
                }
                yield break;
            }

            specController.SpectatePlayer(targetTransform);

            if ( canvasHandler ) {
                canvasHandler.SetCanvasAsActive(CanvasHandler.CanvasType.Spectator);
            } else {
                Debug.Log("No Canvas Handler Set");
            }
        }

        // Reached whether or not spectating was set up, so the defeated player object is always
        // removed at the end.
        if (PhotonNetwork.IsConnected) { // if it's an online game...
            PhotonNetwork.Destroy(photonView); // ...destroy the networked player...
        } else { // ...otherwise
            Destroy(gameObject); // destroy the local player
        }
    }

    /// <summary>
    /// Offline games have no other players to watch, so null is returned; online, the first
    /// Player-tagged object not owned by this client is used.
    /// </summary>
    public static Transform GetNewCameraTargetTransform() {
        if (!PhotonNetwork.IsConnected) {
            return null;
        }
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject player in players) {
            PhotonView playerPhotonView = player.GetPhotonView();
            if (playerPhotonView && !playerPhotonView.IsMine) {
                return player.transform;
            }
        }
        return null;
    }

    IEnumerator DestroyProjectile(GameObject magic) {
        // Projectiles that hit nothing are removed after 2 s.
        yield return new WaitForSeconds(2f);
        Destroy(magic);
    }

    /* -- Photon start -- */
    [PunRPC]
    public void SwitchItem(int playerID, int itemID) {
        // Only the RPC copy on the matching player applies the switch.
        if (photonView.ViewID != playerID) {
            return;
        }
        if (itemID == -1) {
            NewActiveItem (null);
            return;
        } else if (itemID == -2) {
            // The builder wand is the last slot of the owner's six-slot inventory but the only
            // entry of a remote copy's inventory.
            NewActiveItem(inventory[photonView.IsMine ? inventory.Count - 1 : 0]);
            return;
        }
        foreach (GameObject item in inventory) {
            if (item && item.GetPhotonView() && item.GetPhotonView().ViewID == itemID) {
                NewActiveItem (item);
                return;
            }
        }
    }

    /// <summary>
    /// Returns true only for the hit that brings health from above zero to zero. Example: health
    /// 10, damage 15 sets 0 and returns true; later hits return false. Damage in the launcher scene
    /// or after the round ends is ignored.
    /// </summary>
    public bool DoDamage(float damage, PlayerBase damagingPlayer = null) {
        if ( SceneManager.GetActiveScene().name == "Launcher" ) { return false; }
        if ( roundOverDisplay && roundOverDisplay.IsRoundOver() ) { return false; }
        if (damagingPlayer) {
            lastPlayerToDamagePlayer = damagingPlayer;
        }

        if (playerHealth - damage > 0) {
            playerHealth -= damage;
            return false;
        } else {
            if (playerHealth > 0) {
                playerHealth = 0;
                return true;
            }
            playerHealth = 0;
            return false;
        }
    }

    [PunRPC]
    public void ProjectileHit(int projectileID, int VictimID, int OwnerViewID, float damage) {
        // A hit received on a remote copy is forwarded to the local player's instance too, so the
        // local player applies its own damage and hit marker.
        if (!photonView.IsMine) {
            PlayerBase localPlayer = GetLocalPlayer();
            if (localPlayer) {
                localPlayer.ProjectileHit(projectileID, VictimID, OwnerViewID, damage);
            }
        }

        if(OwnerViewID == photonView.ViewID) {
            StartCoroutine(hitMarker.Activate());
        }
        Projectile proj = Projectile.GetProjectile(projectileID);

        // get the owner player of the hit projectile
        PlayerBase ownerPlayer = null;
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        for (int i = 0; i < players.Length; i++) {
            // The last Player-tagged object whose view ID matches the projectile owner is credited
            // as the attacker.
            if (players[i].GetPhotonView().ViewID == OwnerViewID) {
                ownerPlayer = players[i].GetComponent<PlayerBase>();
            }
        }
        // Only the owning client of the victim applies damage; when that hit is the defeating one,
        // all other clients are told.
        if (VictimID == photonView.ViewID && photonView.IsMine && DoDamage(damage, ownerPlayer)) {
            photonView.RPC("PlayerDefeated", RpcTarget.OthersBuffered, VictimID, OwnerViewID );
        }

        if ( proj && proj.gameObject ) {
            Destroy(proj.gameObject);
        }
    }

    [PunRPC]
    public void PlayerDefeated(int VictimID, int OwnerViewID) {
        if (!photonView.IsMine) {
            PlayerBase localPlayer = GetLocalPlayer();
            if (localPlayer) {
                localPlayer.PlayerDefeated(VictimID, OwnerViewID);
            }
        }
        // Only the local player who owns the defeating projectile increases its defeat counter.
        if (photonView.IsMine && OwnerViewID == photonView.ViewID) {
            defeatedCounterDisplay.SetDefeatedPlayersCount(defeatedCounterDisplay.GetDefeatedPlayersCount() + 1);
        }
    }
    /* -- Photon end -- */

    public static PlayerBase GetLocalPlayer() {
        // Returns the first Player-tagged object this client owns; each such object is expected to
        // carry a PhotonView.
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        for (int i = 0; i < players.Length; i++) {
            if (players[i].GetPhotonView().IsMine) {
                return players[i].GetComponent<PlayerBase>();
            }
        }
        return null;
    }

    /// <summary>
    /// Set from outside so a remote copy being watched keeps moving its camera pivot in Update.
    /// </summary>
    public void SetSpectating(bool set) {
        spectating = set;
    }

    public bool IsSpectating() {
        return spectating;
    }

    public bool IsInBuildMode()
    {
        return buildMode;
    }

}
