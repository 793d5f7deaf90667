/*
 * Moves the local networked player each frame through a CharacterController: axis input, scaled by
 * currentAcceleration, drives ground "surf" movement, and gravity grows with airTime while the
 * player is airborne. A jump key press starts two coroutines. JumpPress briefly makes
 * RayGroundCheck report airborne so that JumpEvent's loop does not end at takeoff. JumpEvent lifts
 * the player along jumpFallOff and turns a held jump key into jetpack thrust that burns
 * currentJetFuel until the player touches ground or a ceiling. The server can start the same jump
 * with push forces through Target_ApplyForce. airTime, upForce, fwrdForce, isJumping,
 * initJumpPress and currentAcceleration are shared by several methods, and while spectating Update
 * resets them and flies a free camera instead.
 */
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class PlayerMove : NetworkBehaviour
{
    #region Variables

    /// <summary>
    /// Fetched from the same GameObject in Start.
    /// </summary>
    Player player = null;
    PlayerShoot pShoot = null;

    /// <summary>
    /// Base downward pull; Handle_Gravity multiplies it by gravityScale, so with the default 0.8
    /// that is -20.648 per unit of airTime.
    /// </summary>
    public static float globalGravity = -25.81f;
    /// <summary>
    /// Refilled by JumpInput at 0.65 per second while not jetpacking, capped at maxJetFuel, drained
    /// by JumpEvent at 1.45 per second while thrusting, and reset to full while spectating.
    /// </summary>
    public float currentJetFuel = 0f;
    [SyncVar]
    public float maxJetFuel = 50f;

    /// <summary>
    /// Assigned only by the local player's instance in Start.
    /// </summary>
    public static PlayerMove current;

    // Components //
    public CharacterController charController;
    public Animator weaponView_anim = null;

    // Main Input //
    [Header("Input")]
    [SerializeField] private string horizontalInputName;
    [SerializeField] private string verticalInputName;
    [SerializeField] private float movementSpeed;
    private float horizInput;
    private float vertInput;
    private Vector3 moveDirection;

    // Slope Input //
    [Header("Slope Detection")]
    [SerializeField] private float slopeForce;
    [SerializeField] private float slopeForceRayLength;
    [SerializeField] private float slopeUpRayLength;
    [SerializeField] private float slopeDownRayLength;

    // Jump Input //
    [Header("Jump / Jetpack Conditions")]
    [SerializeField] private KeyCode jumpKey;
    /// <summary>
    /// Sampled by seconds since the jump began; its value scales every upward and forward move in
    /// JumpEvent.
    /// </summary>
    [SerializeField] AnimationCurve jumpFallOff;

    [SyncVar]
    public float jumpMultiplier;
    /// <summary>
    /// While true, RayGroundCheck reports airborne. JumpPress clears it 0.45 s after takeoff, so
    /// JumpEvent's loop condition does not see the ground the player is still standing on.
    /// </summary>
    private bool initJumpPress;
    private bool isJumping;
    private bool isJetpacking;

    // --jump integrated with walk
    private Vector3 move;
    /// <summary>
    /// Last non-zero flat input direction, used to keep sliding after the keys are released.
    /// </summary>
    private Vector3 lastInput;

    /// <summary>
    /// Push forces set by Target_ApplyForce and decayed in JumpEvent; jetpacking also sets upForce
    /// to 25, and both return to 0 on landing.
    /// </summary>
    private float upForce;
    private float fwrdForce;
    private Vector3 fwrdDir;

    // Acceleration
    [Header("Gravity")]
    [SyncVar]
    public float gravityScale = 0.8f;
    [SerializeField] private float groundDetection = 1.25f;
    private Vector3 gravity = Vector3.zero;

    /// <summary>
    /// Grows while airborne and multiplies gravity, so fall speed ramps up. Jetpacking drives it
    /// down toward -1.85, and Handle_Gravity uses that negative value, moving the player upward
    /// once, before Handle_AirTime clamps it to 0.
    /// </summary>
    private float airTime = 0f;

    [Header("Surf / Acceleration")]
    public float currentAcceleration = 0f;
    [SerializeField] private float accelerationMultiplier = 2.5f;
    [SerializeField] private float upSlopeDeccel = 0.95f;
    [SyncVar]
    public float maxAcceleration = 6.85f;
    /// <summary>
    /// True unless Left Shift is held; refreshed each frame by Handle_Acceleration.
    /// </summary>
    private bool isAccelerating = false;

    // Sound Components //
    [Header("Audio")]
    public AudioSource jetpackAsrc = null;
    public AudioSource surfLoopAsrc = null;
    public AudioClip pushJumpSound = null;
    public AudioClip landThumpSound = null;
    public AudioClip jumpInputSound = null;

    #endregion

    #region Unity Callbacks

    private void Awake()
    {
        // Fetched in Awake so it is already set when Start and Update run.
        charController = GetComponent<CharacterController>();
    }

    private void Start()
    {
        // Only the local player's instance records a starting slide direction and claims the
        // static current.
        if (isLocalPlayer)
        {
            lastInput = transform.forward;
            current = this;
        }

        player = GetComponent<Player>();
        pShoot = GetComponent<PlayerShoot>();
        // The surf loop starts silent; Update fades it in and out.
        surfLoopAsrc.volume = 0f;
    }

    private void Update()
    {
        if (isLocalPlayer)
        {
            if (player.currentCondition == GameCondition.In_Game)
            {
                // A dead player cannot steer and loses all speed, but gravity below still pulls
                // them down.
                if (Player.current.currentHealth > 0) { PlayerMovement(); }
                else { currentAcceleration = 0f; }

                Handle_Gravity();

                // The surf loop and the isMoving animation need ground contact and at least 1.25
                // acceleration. Lerp eases the volume toward 0.35 at a rate of 0.45 per second,
                // and fades it out about six times faster, at 2.95.
                if (currentAcceleration >= 1.25f && RayGroundCheck())
                {
                    weaponView_anim.SetBool("isMoving", true);
                    surfLoopAsrc.volume = Mathf.Lerp(surfLoopAsrc.volume, .35f, .45f * Time.deltaTime);
                }
                else
                {
                    weaponView_anim.SetBool("isMoving", false);
                    surfLoopAsrc.volume = Mathf.Lerp(surfLoopAsrc.volume, 0f, 2.95f * Time.deltaTime);
                }

                // A CharacterController overrides direct position changes while enabled, so it is
                // switched off around the teleport back above the origin.
                if (transform.position.y < -125f)
                {
                    charController.enabled = false;
                    transform.position = new Vector3(0f, 15.5f, 0);
                    charController.enabled = true;
                }
            }

            // spectating
            if (player.currentCondition == GameCondition.Spectating)
            {
                // Clears all jump and jetpack state and refills fuel, so play resumes from rest.
                // The string form of StopCoroutine matches how JumpInput starts JumpEvent.
                jetpackAsrc.Stop();
                StopCoroutine("JumpEvent");
                surfLoopAsrc.volume = 0f;
                currentAcceleration = 0f;
                airTime = 0f;

                isJumping = false;
                isJetpacking = false;

                upForce = 0f;
                fwrdForce = 0f;
                fwrdDir = Vector3.zero;
                currentJetFuel = maxJetFuel;

                FreeCamMovement();
            }
        }
    }
    #endregion 

    #region Movement Inputs

    /// <summary>
    /// Reads input, scales it by acceleration and applies the ground move, the momentum slide and
    /// the slope push, then checks for a jump.
    /// </summary>
    void PlayerMovement()
    {
        if (!ChatBehaviour.current.focusedInChat )
        {
            horizInput = Input.GetAxisRaw(horizontalInputName);
            vertInput = Input.GetAxisRaw(verticalInputName);
        }
        else 
        {
            horizInput = 0f;
            vertInput = 0f;
        }

        bool playerHasNoInput = vertInput == 0 && horizInput == 0;

        moveDirection = new Vector3(horizInput, 0f, vertInput);
        // The direction goes from the player's local space into world space. Clamping keeps a
        // diagonal (1,0,1), of length 1.414, from moving faster than a straight input.
        moveDirection = transform.TransformDirection(moveDirection);
        moveDirection = Vector3.ClampMagnitude(moveDirection, 1f);

        move = moveDirection;
        move.y = 0f;

        // Any input starts movement at base speed at least, not at zero.
        if (moveDirection != Vector3.zero)
        {
            if (currentAcceleration < 1f) { currentAcceleration = 1f; }
            else if (currentAcceleration < 0f) { currentAcceleration = 0f; }
        }

        if (currentAcceleration > maxAcceleration)
        {
            currentAcceleration = maxAcceleration;
        }

        Handle_Acceleration();

        // With no keys held but acceleration left and Shift not held, the player keeps sliding
        // along lastInput; move is zero then, so the later move adds nothing.
        if (!playerHasNoInput)
        {
            lastInput = move;
        }
        else if (currentAcceleration > 0 && isAccelerating == true)
        {
            charController.Move(lastInput * movementSpeed * currentAcceleration * Time.deltaTime);
        }

        if (!ChatBehaviour.current.focusedInChat) charController.Move(move * movementSpeed * currentAcceleration * Time.deltaTime);
        // On a slope, the controller is pushed down by half its height times slopeForce per
        // second, which keeps it on the surface going downhill.
        if (OnSlope()) charController.Move(Vector3.down * charController.height / 2 * slopeForce * Time.deltaTime);

        JumpInput();
    }

    /// <summary>
    /// Flies relative to the camera, including vertically, at a fixed 125.5 units per second with
    /// no gravity or acceleration.
    /// </summary>
    void FreeCamMovement()
    {
        if (ChatBehaviour.current.focusedInChat)
        {
            return;
        }

        horizInput = Input.GetAxisRaw(horizontalInputName);
        vertInput = Input.GetAxisRaw(verticalInputName);

        moveDirection = new Vector3(horizInput, 0f, vertInput);
        moveDirection = Camera.main.transform.TransformDirection(moveDirection);
        moveDirection = Vector3.ClampMagnitude(moveDirection, 1f);

        move = moveDirection;

        charController.Move(move * 125.5f * Time.deltaTime);
    } 
    #endregion

    #region Ground & Air Movement Checks

    bool OnSlope()
    {
        // Reporting no slope mid-jump stops the slope downforce from fighting the jump.
        if (isJumping == true) { return false; }

        // Any hit within half the height times slopeForceRayLength whose normal is not straight up
        // counts as a slope.
        if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit slopeHit, charController.height / 2 * slopeForceRayLength))
            if (slopeHit.normal != Vector3.up)
                return true;

        return false;
    }

    public void Handle_Gravity()
    {
        // Skipped while the controller is disabled (during the fall teleport) or outside the game.
        if (!charController.enabled)
        {
            return;
        }

        if (player.currentCondition != GameCondition.In_Game)
        {
            return;
        }

        // For example, an airTime of 2 gives a downward move of 41.3 units per second.
        gravity = (globalGravity * gravityScale) * Vector3.up;
        if (!RayGroundCheck())
        {
            charController.Move(gravity * airTime * Time.deltaTime);
        }

        Handle_AirTime();
    }

    /// <summary>
    /// Casts a ray down groundDetection units against the Ground layer only, and always answers
    /// true outside the game. A hit restores the stepOffset that JumpEvent set to 0.
    /// </summary>
    public bool RayGroundCheck()
    {
        if (initJumpPress)
        {
            return false;
        }

        LayerMask layersToQuery = LayerMask.GetMask("Ground");
        if (Physics.Raycast(transform.position, Vector3.down, groundDetection, layersToQuery) || player.currentCondition != GameCondition.In_Game)
        {
            charController.stepOffset = .65f;
            return true;
        }
        else
        {
            return false;
        }
    }
    #endregion

    #region Jump & Jetpack Movements

    private void JumpInput()
    {
        if (currentJetFuel < maxJetFuel && isJetpacking == false)
        {
            currentJetFuel += 0.65f * Time.deltaTime;
        }

        if (currentJetFuel > maxJetFuel)
        {
            currentJetFuel = maxJetFuel;
        }

        // Placed before the isJumping early return so the jetpack sound still stops mid-jump when
        // the key is released, fuel runs out, jetpacking ends or the player dies.
        if ((Input.GetKeyUp(jumpKey) || currentJetFuel <= 0f || isJetpacking == false) || player.currentHealth <= 0) { jetpackAsrc.Stop(); }

        // A jump in progress blocks a new one; JumpEvent handles the held key from here.
        if (isJumping) { return; }

        if (ChatBehaviour.current.focusedInChat)
        {
            return;
        }

        if (Input.GetKeyDown(jumpKey))
        {
            initJumpPress = true;
            isJumping = true;

            player.local_aSrc.PlayOneShot(jumpInputSound, .45f);
            // Started by name so the string-based StopCoroutine calls elsewhere can stop them.
            StartCoroutine("JumpEvent");
            StartCoroutine("JumpPress");
        }
    }

    /// <summary>
    /// Runs on the owning client when the server calls it. Both coroutines are restarted, not just
    /// started, so a push mid-jump replaces the current jump loop instead of running a second one.
    /// </summary>
    [TargetRpc]
    public void Target_ApplyForce(float upwardsForce, float forwardForce, Vector3 dir)
    {
        isJumping = true;
        initJumpPress = true;
        upForce = upwardsForce;
        fwrdForce = forwardForce;
        fwrdDir = dir;

        StopCoroutine("JumpPress");
        StopCoroutine("JumpEvent");
        StartCoroutine("JumpPress");
        StartCoroutine("JumpEvent");

        if (fwrdForce > 0)
        {
            Player.current.local_aSrc.PlayOneShot(pushJumpSound, .45f);
        }
    }

    IEnumerator JumpPress()
    {
        yield return new WaitForSeconds(0.45f);

        initJumpPress = false;
    }

    /// <summary>
    /// Each pass runs once per frame (yield null) until RayGroundCheck finds ground or the last
    /// Move hit a ceiling.
    /// </summary>
    IEnumerator JumpEvent()
    {
        float timeInAir = 0f;
        float jetpackUnlock = 0f;

        // With Left Shift held, the push direction is replaced by a random one; in either case 357
        // flattens it to the horizontal plane.
        if (isAccelerating == false)
        {
            fwrdDir = UnityEngine.Random.insideUnitSphere;
        }

        fwrdDir.y = 0f;

        Vector3 randomizeDir = UnityEngine.Random.insideUnitSphere;

        // A zero stepOffset keeps the controller from stepping onto ledges while airborne; landing
        // restores it.
        charController.stepOffset = 0f;

        // A forward push starts the player at full speed.
        if (fwrdForce > 0f)
        {
            currentAcceleration = maxAcceleration;
        }

        do
        {
            float jumpForce = jumpFallOff.Evaluate(timeInAir);

            if (Player.current.isPushed == true && isJetpacking == false)
            {
                isJetpacking = true;
            }

            // A forward push loses 9.24 per second, so a force of 18.48 lasts about 2 s. A value
            // that dips below zero is clamped to 0 on the next pass.
            if (fwrdForce < 0f)
            {
                fwrdForce = 0f;
            }
            else
            {
                fwrdForce -= 9.24f * Time.deltaTime;
            }

            if (upForce < 0f)
            {
                upForce = 0f;
            }
            else
            {
                upForce -= 0.65f * Time.deltaTime;
            }
            
            // While upForce is left it replaces jumpMultiplier as the lift factor; both are shaped
            // by the curve.
            if (upForce > 0f)
            {
                charController.Move(Vector3.up * jumpForce * upForce * Time.deltaTime);
            }
            else
            {
                charController.Move(Vector3.up * jumpForce * jumpMultiplier * Time.deltaTime);
            }

            if (fwrdForce > 0f)
            {
                charController.Move(fwrdDir * jumpForce * fwrdForce * Time.deltaTime);
            }

            timeInAir += Time.deltaTime;

            if (isJetpacking == true && fwrdForce <= 0f)
            {
                currentAcceleration -= .25f * Time.deltaTime;
            }

            // The jump key must be held for 0.25 s in total during the jump to unlock the jetpack.
            // The counter is never reset, so short presses add up.
            if (Input.GetKey(jumpKey) && jetpackUnlock < .25f)
            {
                jetpackUnlock += Time.deltaTime;
            }

            if (jetpackUnlock >= .25f)
            {
                //jetpack
                if (Input.GetKey(jumpKey) && currentJetFuel > 0f && Player.current.currentHealth > 0)
                {
                    if (!jetpackAsrc.isPlaying)
                    {
                        jetpackAsrc.Play();
                    }

                    isJetpacking = true;

                    // Without a forward push, thrust also carries the player along their facing.
                    if (fwrdForce == 0f)
                    {
                        charController.Move(transform.forward * jumpForce * 22.65f * Time.deltaTime);
                    }

                    // Starting to thrust on a full tank clears the fall speed built up so far.
                    if (currentJetFuel == maxJetFuel)
                    {
                        airTime = 0f;
                    }

                    // Constant lift plus upForce = 25 means the lift at 397 uses upForce on the
                    // following passes. airTime is pushed down 42 per second until it drops below
                    // -1.85.
                    charController.Move(Vector3.up * 14.85f * Time.deltaTime);

                    currentAcceleration -= .15f * Time.deltaTime;
                    currentJetFuel -= 1.45f * Time.deltaTime;
                    upForce = 25f;

                    if (airTime > -1.85f)
                    {
                        airTime -= 42f * Time.deltaTime;
                    }
                }
            }

            yield return null;
        } while (!RayGroundCheck() && (charController.collisionFlags & CollisionFlags.Above) == 0);

        // Landing or a ceiling hit ends the jump and clears both forces.
        isJumping = false;
        isJetpacking = false;
        upForce = 0f;
        fwrdForce = 0f;

        charController.stepOffset = 1.25f;
    }

    #endregion

    #region Acceleration & Movement Speed Settings

    private void Handle_Acceleration() // For the Surfing Mechanic
    {
        // Holding Left Shift means not accelerating, which brakes.
        isAccelerating = !Input.GetKey(KeyCode.LeftShift);

        // With no input, Shift brakes at 8.35 × 0.95 ≈ 7.9 per second; otherwise speed drains at
        // 0.95 per second.
        if (moveDirection == Vector3.zero)
        {
            if (isAccelerating == false)
            {
                if (currentAcceleration > 0) { currentAcceleration -= upSlopeDeccel * 8.35f * Time.deltaTime; } // Slow down because you arent accelerating forward
            }
            else
            {
                if (currentAcceleration > 0)
                {
                    currentAcceleration -= upSlopeDeccel * Time.deltaTime;  // Slow down because you're not moving
                }
            }
        }
        else
        {
            // Slow down during the course of time
            if (isAccelerating == false)
                if (RayGroundCheck())
                {
                    currentAcceleration -= upSlopeDeccel * 8.35f * Time.deltaTime;
                }
                else
                {
                    currentAcceleration -= upSlopeDeccel * 2.35f * Time.deltaTime;
                }

            // Flying straight without strafing or a push gains speed with airTime, e.g. airTime 10
            // gives 0.265 per second; strafing in the air costs 0.85 × upSlopeDeccel.
            if (!RayGroundCheck() && upForce == 0f && horizInput == 0f)
                currentAcceleration += .0265f * airTime * Time.deltaTime;


            if (horizInput != 0 && !RayGroundCheck())
            {
                currentAcceleration -= upSlopeDeccel * .85f * Time.deltaTime;
            }

            // On the ground without Shift, forward or back input adds accelerationMultiplier per
            // second, while pure strafing drains 0.15 per second.
            if (RayGroundCheck() && isAccelerating == true)
            {
                // Accelerate when going forward
                LayerMask layersToQuery = LayerMask.GetMask("Ground");

                if (vertInput != 0f)
                {
                    currentAcceleration += accelerationMultiplier * Time.deltaTime;
                }
                else
                {
                    currentAcceleration -= .15f * Time.deltaTime;
                }

                // If you land on a solid slope that impedes your movement (not newtonian)
                if (Physics.Raycast(transform.position, transform.forward, out RaycastHit slopeHitUpSloped, slopeUpRayLength, layersToQuery))
                {
                    if (slopeHitUpSloped.normal != Vector3.back)
                    {
                        if (vertInput > 0)
                            currentAcceleration -= upSlopeDeccel * Time.deltaTime;      // Slowing the player down - going forward

                        if (vertInput < 0 && OnSlope() == true)
                            currentAcceleration += accelerationMultiplier * 2.85f * Time.deltaTime;     // Faster accel speed when going backwards to compensate for slopes that slow you down (fake newtonian)
                    }
                }

                // The same rule for the ray behind the player, without the normal check.
                if (Physics.Raycast(transform.position, -transform.forward, out RaycastHit slopeHitDownSloped, slopeDownRayLength, layersToQuery))
                {
                    if (vertInput < 0)
                    {
                        currentAcceleration -= upSlopeDeccel * Time.deltaTime; // Slowing the player down - going backward
                    }

                    if (vertInput > 0 && OnSlope() == true)
                        currentAcceleration += accelerationMultiplier * 2.85f * Time.deltaTime;     // Faster accel speed when going downwards to compensate for slopes that slow you down (fake newtonian)
                }

                // The right and left rays apply the same rule to horizontal input.
                if (Physics.Raycast(transform.position, transform.right, out RaycastHit slopeHitRightSloped, slopeUpRayLength, layersToQuery))
                {
                    if (slopeHitRightSloped.normal != Vector3.left)
                    {
                        if (horizInput > 0)
                        {
                            currentAcceleration -= upSlopeDeccel * Time.deltaTime;      // Slowing the player down - going right
                        }

                        if (horizInput < 0 && OnSlope() == true)
                            currentAcceleration += accelerationMultiplier * 2.85f * Time.deltaTime;     // Faster accel speed when going left to compensate for slopes that slow you down (fake newtonian)
                    }
                }

                if (Physics.Raycast(transform.position, -transform.right, out RaycastHit slopeHitLeftSloped, slopeDownRayLength, layersToQuery))
                {
                    if (slopeHitLeftSloped.normal != Vector3.right)
                    {
                        if (horizInput < 0)
                        {
                            currentAcceleration -= upSlopeDeccel * Time.deltaTime; // Slowing the player down - going left
                        }

                        if (horizInput > 0 && OnSlope() == true)
                            currentAcceleration += accelerationMultiplier * 2.85f * Time.deltaTime;     // Faster accel speed when going right to compensate for slopes that slow you down (fake newtonian)
                    }
                }
            }
        }

    }

    private void Handle_AirTime()
    {
        // Clears any negative value left by the jetpack before adding more.
        if (airTime < 0)
        {
            airTime = 0f;
        }

        // Airtime builds almost twice as fast while Shift brakes, so gravity ramps up sooner.
        float airTimeRate = (isAccelerating == true) ? 18.5f : 35.5f;
       
        if (!RayGroundCheck())
            airTime += airTimeRate * Time.deltaTime;

        // The controller's own grounded flag from the last Move resets airTime even when the ray
        // missed.
        if (charController.isGrounded)
            airTime = 0f;
    }
    #endregion
}
