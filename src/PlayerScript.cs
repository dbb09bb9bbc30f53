/*
 * Moves a third-person character on the owning client only, while other clients' copies return at
 * the top of Update. A CharacterController is moved by input that is turned relative to the main
 * camera, and separately by gravity. Each frame runs gravity, then refreshes the grounded flag,
 * then horizontal movement, so gravity reads the grounded state left by the previous frame's Move
 * calls. Facing is smoothed toward the input direction rotated by the camera's yaw.
 */
using Unity.Netcode;
using UnityEngine;
using Cinemachine;

[RequireComponent(typeof(CharacterController))]
public class PlayerScript : NetworkBehaviour
{
    public float jumpHeight = 2f;
    public float gravity = -15f;
    public float walkSpeed = 6f;

    private float characterSpeed = 6f;
    private float wavingDirection = 0.5f;
    private float groundDistance = 0.2f;

    private float climbingRayLength = 1f;

    private float turnSmoothness = 0.1f;
    [SerializeField] private CinemachineFreeLook myCamera;
    public float verticalVelocity;

    public Transform groundCheck;
    public LayerMask groundMask;
    public LayerMask climbLayerMask;

    bool isCrouching;
    Transform cam;

    float speed ;
    float horizontal;
    float vertical;
    float walkValue;
    float walkBlend;
    float wavingValue;
    bool isWaving;
    bool isGrounded;
    bool isClimbing;
    CharacterController player;



    void Start()

    {
        if (IsOwner)
        {
        // Raising the FreeLook priority makes the owner's own camera win over the cameras on other
        // players' objects.
        myCamera.Priority = 100;
        }
        cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Transform>();
        player = GetComponent<CharacterController>();

    }
    void Update()
    {
        if (!IsOwner) return;
        JumpAndGravity();
        GroundCheck();
        Move();
    }
    private float camY;
    private float targetangle;
    private bool canClimb;
    private float turnSmoothVelocity;
    private RaycastHit hit;
    private Vector3 moveDir;
    private bool isHit;
    private Vector3 directionNotPressed;
    private void RotateDirection(Vector3 direction, float camY)
    {
        // For example, input (1,0,1) normalizes to about (0.707,0,0.707), Atan2 gives 45 degrees,
        // and with a camera yaw of 90 the target is 135.
        targetangle = (Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg) + camY;
        float angle = Mathf.SmoothDampAngle(transform.eulerAngles.y, targetangle, ref turnSmoothVelocity, turnSmoothness);
        transform.rotation = Quaternion.Euler(0, angle, 0);
        moveDir = Quaternion.Euler(0f, angle, 0f) * Vector3.forward;
    }

    private void JumpAndGravity()
    {
        if (isClimbing) return;
        if (isGrounded && verticalVelocity < 0)
        {
            // A small negative value instead of zero keeps the controller pressing into the
            // ground, so isGrounded stays true after the next Move.
            verticalVelocity = -2f;
        }
        verticalVelocity += gravity * Time.deltaTime;        
        player.Move(new Vector3(0, verticalVelocity, 0) * Time.deltaTime);
    }

    void GroundCheck()
    {
        isGrounded = player.isGrounded;
        
    }



    void Move()
    {
        if (isClimbing) return;
        // Input is read only on the ground, so in the air the last direction keeps being applied.
        if (isGrounded)
        {
            horizontal = Input.GetAxisRaw("Horizontal");
            vertical = Input.GetAxisRaw("Vertical");
        }
        Vector3 direction = new Vector3(horizontal, 0, vertical).normalized;
        if (direction.magnitude > 0.1f)
        {
            walkValue = 1;
            camY = cam.eulerAngles.y;
            RotateDirection(direction, camY);
            speed = characterSpeed;
            directionNotPressed = new Vector3(horizontal, 0, vertical).normalized;
            player.Move(moveDir.normalized * speed * Time.deltaTime);
        }
        else
        {
            walkValue = 0;
            // With no input, the character keeps turning toward the last pressed direction using
            // the last camera yaw, so it holds its facing instead of snapping to forward.
            RotateDirection(directionNotPressed, camY);
            speed = 0;           
        }
        if (walkBlend != walkValue)
        {
            // Eases toward 0 or 1 by deltaTime times 10, about a sixth of the gap per frame at 60
            // fps, then snaps once it is within 0.01 so it settles exactly.
            walkBlend = Mathf.Lerp(walkBlend, walkValue, Time.deltaTime * 10);
            if (walkBlend < 0.01f)
            {
                walkBlend = 0f;
            }
            if (walkBlend > 0.99f)
            {
                walkBlend = 1f;
            }
        }
    }
}
