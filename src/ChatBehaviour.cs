/*
 * Runs per-player networked chat over Mirror. The local player types into an input field, a server
 * command relays the text, and a client RPC broadcasts it so that each owning client appends it to
 * a rolling on-screen log. A static event links the RPC on any player object to the instance the
 * client owns. Update fades the log, shows or hides the box and tints the backdrops, and a short
 * coroutine debounces key presses. Messages that match a VoxSound command also play that clip on
 * all clients.
 */
using UnityEngine;
using Mirror;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Linq;
using System.Collections;

public class ChatBehaviour : NetworkBehaviour
{
    private Player player = null;

    [SerializeField] private GameObject playerInterface = null;

    [Header("MessageBox Params")]
    public List<string> messages = new List<string>();

    /// <summary>
    /// When the log already holds this many lines, the oldest one is dropped before a new one is
    /// added.
    /// </summary>
    [SerializeField] private int maxLines = 6;

    [SerializeField] private Text inputPlaceHolderText = null;

    [SerializeField] private RectTransform chatBox = null, chatBoxMask = null;

    /// <summary>
    /// This countdown keeps the log fully visible. It drains at 1.35 per second, so a reset to 8.5
    /// lasts about 6.3 seconds before fading starts.
    /// </summary>
    private float textFadeTimer = 0f;

    private bool inputBuffer = false;

    [SerializeField] private InputField chatInput = null;

    [SerializeField] private Text chatText = null;

    [SerializeField] private CanvasGroup chatTextGroup = null;

    private bool hideChat = false;
     
    public bool focusedInChat = false;

    [Header("Chatbox Images")]
    [SerializeField] private Image chatBoxBackdrop = null;
    [SerializeField] private Image chatBoxInputBackdrop = null;

    private Color snapShotBoxBackdrop = Color.white, snapShotInputBackdrop = Color.white;

    [Header("Audio")]
    public AudioSource aSrc = null;
    [SerializeField] private AudioClip loginSfx = null, msgSfx = null, typeSfx = null;

    [SerializeField] private VoxSound[] voxSounds;

    [Header("Emotes")]
    public bool isEmoting = false;

    [SerializeField] private EmoteCommand[] emoteCommands = new EmoteCommand[1];

    private string emoteList;

    public static ChatBehaviour current = null;

    /// <summary>
    /// The event is static, so the RPC on any player's object raises it. Only instances that gain
    /// authority subscribe, in OnStartAuthority, so messages reach the locally owned chat.
    /// </summary>
    private static event System.Action<string> OnMessage;

    void Awake()
    {
        player = GetComponent<Player>();

        playerInterface.SetActive(false);

        // These original colors are the targets the backdrops fade back to while the input field
        // is focused.
        snapShotBoxBackdrop = chatBoxBackdrop.color;
        snapShotInputBackdrop = chatBoxInputBackdrop.color;
    }

    public override void OnStartAuthority()
    {
        current = this;

        playerInterface.SetActive(true);

        ChatBehaviour.OnMessage += HandleNewMessage;

        NetworkClient.RegisterHandler<ServerMessage>(OnServerMessage);

        aSrc.PlayOneShot(loginSfx, 0.55f);
    }

    void Update()
    {
        if(!isLocalPlayer)
        return;

        // While the player is buffering, the log is wiped every frame.
        if(player.currentCondition == GameCondition.Buffering)
        {
            if(messages.Count > 0)
            {
                messages.Clear();
            }

            chatText.text = string.Empty;
        }

        if(textFadeTimer > 0)
        {
            textFadeTimer -= 1.35f * Time.deltaTime;
        }

        if(textFadeTimer <= 0 && !focusedInChat)
        {
            textFadeTimer = 0;

            // Once the countdown has run out and the input is unfocused, the alpha eases toward
            // zero at a rate of 6.5 per second.
            chatTextGroup.alpha = Mathf.Lerp(chatTextGroup.alpha, 0.0f, 6.5f * Time.deltaTime);
        }

        if(focusedInChat)
        {
            chatTextGroup.alpha = 1.0f;

            textFadeTimer = 8.5f;
        }

        HandleInput();

        chatBox.gameObject.SetActive(!hideChat);

        if(chatInput.isFocused)
        {
            chatBoxBackdrop.color = Color.Lerp(chatBoxBackdrop.color, snapShotBoxBackdrop, 15.5f * Time.deltaTime);
            chatBoxInputBackdrop.color = Color.Lerp(chatBoxInputBackdrop.color, snapShotInputBackdrop, 15.5f * Time.deltaTime);
        }
        else
        {
            chatBoxBackdrop.color = new Color(snapShotBoxBackdrop.r, snapShotBoxBackdrop.g, snapShotBoxBackdrop.b, 0.01f);
            chatBoxInputBackdrop.color = new Color(snapShotInputBackdrop.r, snapShotInputBackdrop.g, snapShotInputBackdrop.b, 0.01f);

            inputPlaceHolderText.text = "Press enter to chat...";
        }

        // focusedInChat is updated last, so HandleInput earlier in this frame sees last frame's
        // focus state when deciding whether Enter opens or closes the field.
        focusedInChat = chatInput.isFocused;
    }

    /// <summary>
    /// Sets inputBuffer for 0.2 seconds, during which HandleInput ignores keys, so one press is not
    /// handled twice.
    /// </summary>
    private IEnumerator InputBuffer()
    {
        inputBuffer = true;

        yield return new WaitForSeconds(0.2f);

        inputBuffer = false;
    }

    void HandleInput()
    {
        if(inputBuffer == true)
            return;

        if(Input.GetKeyDown(KeyCode.Return))
        {
            hideChat = false;

            if(!focusedInChat)
            {
                aSrc.PlayOneShot(loginSfx, 0.55f);

                chatInput.ActivateInputField();
            }
            else
            {
                chatInput.DeactivateInputField();
                EventSystem.current.SetSelectedGameObject(null);
            }

            StartCoroutine("InputBuffer");
        }


        // While the player is typing, N goes into the text instead of toggling the chat box.
        if(focusedInChat == true)
            return;

        if(Input.GetKeyDown(KeyCode.N))
        {
            if(!hideChat)
                hideChat = true;  
            else
                hideChat = false;

            StartCoroutine("InputBuffer");
        }
    }

    #region - Bubble Text Show -

    //<<<  COMMANDS >>>

    [Command]
    public void CmdBubbleDisp(bool dispOn)
    {
        RpcBubbleDisp(dispOn);
    }

    [ClientRpc]
    public void RpcBubbleDisp(bool dispOn)
    {
        
    }

    #endregion

    #region - Chat Functionality -

    //<<<  RECEIVER >>>

    [ClientCallback]
    private void OnDestroy()
    {
        if (!hasAuthority)
            return;

        ChatBehaviour.OnMessage -= HandleNewMessage;
    }

    private void HandleNewMessage(string message)
    {
        if(chatText == null)
            return;

        // Checking for equality is enough because the list grows by one at a time up to maxLines.
        // The text is then rebuilt from scratch, with each line prefixed by a newline.
        if(messages.Count == maxLines)
            messages.RemoveAt(0);

        messages.Add(message);

        this.chatText.text = "";

        foreach(string m in messages)
            this.chatText.text += "\n" + m;

        aSrc.PlayOneShot(msgSfx, 0.95f);

        chatTextGroup.alpha = 1.0f;

        textFadeTimer = 8.5f;
    }

    private void OnServerMessage(ServerMessage msg)
    {
        // Server notices arrive as ServerMessage and are tinted yellow with rich-text tags.
        HandleNewMessage("<color=yellow>" + msg.servMsg + "</color>");
    }

    public void Init_TypeSfx()
    {
        aSrc.PlayOneShot(typeSfx, 0.45f);
    }

    //<<<  SENDER >>>

    [Client]
    public void Send(string message)
    {
        if(!isClient)
            return;

        if(!isLocalPlayer)
            return;

        // Calls made without an Enter or keypad Enter press this frame do nothing.
        if(!Input.GetKeyDown(KeyCode.KeypadEnter) && !Input.GetKeyDown(KeyCode.Return))
            return;

        if (string.IsNullOrWhiteSpace(message))
            return;

        EventSystem.current.SetSelectedGameObject(null);

        // Every entry whose command equals the whole message triggers its sound, and the message
        // is still posted as chat.
        for(int i = 0; i < voxSounds.Length; i++)
        {
            if(message == voxSounds[i].voxCommand)
            {
                CmdEmitVoxSound(i);
            }
        }   

        // Angle brackets would form rich-text tags, so such text is replaced by a local notice and
        // nothing is sent.
        if(message.Contains('<') || message.Contains('>'))
        {
            message = string.Empty;

            HandleNewMessage("Message contains bad characters");
        }

        if(message != string.Empty)
        {
            CmdSendMessage(player.playerNickname + ": " + message);
        }

        chatInput.text = string.Empty;

        focusedInChat = false;

        StartCoroutine("InputBuffer");
    }

    #region - Server Functions -

    #region - Chat Protocol -

    [Command]
    private void CmdEmitVoxSound(int voxNum)
    {
        // The index comes from a client, so the server checks it and drops any out-of-range value
        // before broadcasting.
        if(voxNum < 0 || voxNum >= voxSounds.Length)
            return;

        RpcEmitVoxSound(voxNum);
    }

    [ClientRpc]
    private void RpcEmitVoxSound(int voxNum)
    {
        if(voxNum < 0 || voxNum >= voxSounds.Length)
            return;

        aSrc.PlayOneShot(voxSounds[voxNum].voxSound, 0.85f);
    }

    [Command]
    public void CmdSendMessage(string message)
    {
        // The server repeats the bracket check independently of Send, and empty or rejected text
        // is not broadcast.
        if(message.Contains('<') || message.Contains('>'))
        {
            message = string.Empty;
        }

        if(message == string.Empty)
            return;

        RpcHandleMessage(message);
    }

    #endregion

    #endregion

    [ClientRpc]
    private void RpcHandleMessage(string message) 
    {
        OnMessage?.Invoke(message);
    }

    #endregion
}
