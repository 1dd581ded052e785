// Stand-in for Photon (Photon.Pun, Photon.Realtime): the view that says which player owns an object.
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        public string NickName { get; set; }
    }
}

namespace Photon.Pun
{
    public class PhotonView : MonoBehaviour
    {
        /// <summary>The player who owns this view; a run sets it.</summary>
        public Photon.Realtime.Player Owner { get; set; }
    }
}
