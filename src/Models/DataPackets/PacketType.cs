/*
 * Each member's position, 0 to 5, is the int that packets write as their first four bytes.
 */
namespace MeetingRoomClientModel.Models.DataPackets
{
    public enum PacketType {
        ImageChunk,
        ImageUpdate,
        CursorUpdate,
        DoneMsg,
        HeartBeat,
        AuthData
    }
}
