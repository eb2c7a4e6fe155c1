/*
 * Constructed by Core's image worker before its capture loop; Core uses no member of it.
 */
namespace MeetingRoomClientModel {
	internal class ScreenCapper {
	}
}
