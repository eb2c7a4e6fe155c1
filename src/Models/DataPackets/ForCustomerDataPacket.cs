/*
 * Adds CustomerDataToByteArray, a second and shorter byte form that subclasses build from a subset
 * of their fields.
 */
namespace MeetingRoomClientModel.Models.DataPackets
{
    public abstract class ForCustomerDataPacket : DataPacket
    {
        public abstract byte[] CustomerDataToByteArray();

        public ForCustomerDataPacket(PacketType pt)
            : base(pt)
        {
        }
    }
}
