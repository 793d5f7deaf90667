/*
 * A network message whose only content is the text in servMsg.
 */
using Mirror;

public struct ServerMessage : NetworkMessage
{
    public string servMsg;
}
