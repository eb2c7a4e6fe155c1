/*
 * Holds one shared instance of each view model in static fields that any code can reach.
 */
using MeetingRoomClientModel.ViewModels;

namespace MeetingRoomClientModel
{
    public static class VMs
    {
        public static VM_Splash SplashVM;
        public static VM_ControlWindow ControlWindowVM;
        public static VM_NoStream NoStreamVM;
    }
}
