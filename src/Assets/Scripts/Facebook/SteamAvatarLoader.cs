/*
 * Fetches a Steam user's medium avatar into a Texture2D, and callers poll doneLoading and error to
 * see when it is finished. Either constructor sets both flags at once when Steamworks is not
 * running; otherwise LoadAvatarImage asks Steam for the avatar handle. A zero handle means Steam
 * does not have the image yet, so the loader requests user information and subscribes
 * HandleFriendsPersonaStateChange once; the handler calls LoadAvatarImage again when that user's
 * persona changes. Once a handle exists, the RGBA pixels are read into unmanaged memory, copied
 * into the texture, and doneLoading is set.
 */
using System;
using System.Runtime.InteropServices;
using ManagedSteam;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;
using UnityEngine;

public partial class SteamAvatarLoader
{
    public bool doneLoading;
    public bool error;
    
    protected bool callbackRegistered;
    protected SteamID steamId;

    /// <summary>
    /// Creates an instance of the steam avatar loader. This constructor assumes a userID instead of a steamID,
    /// where the string is a parse-able version of the steamID.
    /// </summary>
    /// <param name="userId">The steam ID as a string</param>
    public SteamAvatarLoader(string userId)
    {
        if (Steamworks.SteamInterface == null)
        {
            doneLoading = true;
            error = true;
            return;
        }
        // An id string that does not convert ends the load with error set and no request made.
        if (ConvertToSteamID(userId, out steamId))
        {
            LoadAvatarImage();
        }
        else
        {
            error = true;
            doneLoading = true;
        }
    }

    public SteamAvatarLoader(SteamID steamId)
    {
        if (Steamworks.SteamInterface == null)
        {
            doneLoading = true;
            error = true;
            return;
        }
        this.steamId = steamId;
        LoadAvatarImage();
    }

    public Texture2D avatar { get; private set; }

    /// <summary>
    /// Both accessors read Steamworks.SteamInterface on each use, so it must be non-null at that
    /// moment.
    /// </summary>
    static IFriends friends { get { return Steamworks.SteamInterface.Friends; } }
    static IUtils utils { get { return Steamworks.SteamInterface.Utils; } }

    public static bool IsAvatarInSteamworksCache(string userId)
    {
        if (Steamworks.SteamInterface == null)
        {
            Debug.LogError("Steamworks not initialized yet, can't check Steamworks cache!");
            return false;
        }

        SteamID steamId;
        if(ConvertToSteamID(userId, out steamId))
        {
            // A nonzero handle means Steam already holds this user's medium avatar.
            return friends.GetMediumFriendAvatar(steamId).AsInt32 != 0;    
        }

        return false;
    }

    protected void LoadAvatarImage()
    {
        // Once loading has finished either way, repeat calls such as late persona events do
        // nothing.
        if (error || doneLoading) { return; }

        ImageHandle imageHandle = friends.GetMediumFriendAvatar(steamId);
        if (imageHandle.AsInt32 == 0)
        {
            // A true result means the data will arrive later through a persona-state event; the
            // handler is added only once, and the method returns to wait for it.
            if (friends.RequestUserInformation(steamId, false))
            {
                if (!callbackRegistered)
                {
                    friends.PersonaStateChange += HandleFriendsPersonaStateChange;
                    callbackRegistered = true;
                }
                return;
            }
            error = true;
            doneLoading = true;
        }
        if (callbackRegistered)
        {
            friends.PersonaStateChange -= HandleFriendsPersonaStateChange;
        }
        imageHandle = friends.GetMediumFriendAvatar(steamId);
       
        UtilsGetImageSizeResult result = utils.GetImageSize(imageHandle);
        if (result.Result)
        {
            int pixelCount = (int)(result.Height * result.Width);
            // Four bytes per pixel, in red, green, blue, alpha order; a 64 by 64 avatar is 4096
            // pixels and needs 16384 bytes.
            int bytesToRead = 4 * pixelCount;
            IntPtr unmanagedBuffer = Marshal.AllocHGlobal(bytesToRead);
            if (utils.GetImageRGBA(imageHandle, unmanagedBuffer, bytesToRead))
            {
                avatar = new Texture2D((int)result.Width,(int)result.Height);
                byte[] imageData = new byte[bytesToRead];
                Marshal.Copy(unmanagedBuffer, imageData, 0, bytesToRead);

                int data = 0;
                // Buffer rows are read in order but written from the highest texture row down, so
                // the image is flipped vertically relative to buffer order.
                for (int height = (int)result.Height - 1; height >= 0; height--)
                {
                    for (int width = 0; width < (int)result.Width; width++)
                    {
                        byte red = imageData[data++];
                        byte green = imageData[data++];
                        byte blue = imageData[data++];
                        byte alpha = imageData[data++];
                        if (height < avatar.width && width < avatar.height)
                        {
                            Color32 color = new Color32(red, green, blue, alpha);
                            avatar.SetPixel(width, height, color);
                        }
                    }
                }

                avatar.Apply();    
            }

            // The unmanaged buffer is freed whether or not the RGBA read succeeded; if the read
            // failed, avatar stays null.
            Marshal.FreeHGlobal(unmanagedBuffer);
        }


        // This is reached whatever the size and pixel reads returned, so doneLoading alone does
        // not mean avatar is set.
        doneLoading = true;

    }

    void HandleFriendsPersonaStateChange(PersonaStateChange value)
    {
        if (error || doneLoading) { return; }
        // Events for other users are ignored.
        if (value.SteamID == steamId)
        {
            LoadAvatarImage();
        }
    }
}
