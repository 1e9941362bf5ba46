/*
 * Checks and, when needed, requests runtime permissions for the microphone and the camera through
 * MAUI's Permissions API, and returns whether access is granted.
 */
using Microsoft.Maui.ApplicationModel;
using System.Threading.Tasks;

namespace AlreBex.Services
{
    public static class PermissionsController
    {
        public static async Task<bool> GetMicrophoneAsync()
        {
            return await CheckAndRequestPermissionAsync<Permissions.Microphone>();
        }
        public static async Task<bool> GetCameraAsync()
        {
            return await CheckAndRequestPermissionAsync<Permissions.Camera>();
        }
        private static async Task<bool> CheckAndRequestPermissionAsync<T>() where T : Permissions.BasePermission, new()
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<T>();

            if (status == PermissionStatus.Granted)
            {
                return true;
            }

            // A denied permission is not requested again, so the user is not prompted a second
            // time.
            if (status == PermissionStatus.Denied)
            {
                return false;
            }

            // Any other status, such as Unknown, leads to a request, and only a Granted answer
            // returns true.
            status = await Permissions.RequestAsync<T>();
            return status == PermissionStatus.Granted;
        }
    }
}
