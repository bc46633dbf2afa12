// Stand-in for Xbox LIVE profiles: a local profile named after the operating system's user, signed
// in through the Guide stand-in's sign-in pane. There is no LIVE here.
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        public string Gamertag { get; internal set; }
    }

    public sealed class SignedInGamer : Gamer
    {
        internal SignedInGamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public bool IsSignedInToLive
        {
            get { return false; }
        }

        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    public sealed class GamerPrivileges
    {
        /// <summary>
        /// A local profile has no LIVE account to buy with.
        /// </summary>
        public bool AllowPurchaseContent
        {
            get { return false; }
        }
    }

    public sealed class SignedInGamerCollection
    {
        private readonly SignedInGamer[] Gamers = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex index]
        {
            get { return Gamers[(int)index]; }
            internal set { Gamers[(int)index] = value; }
        }
    }
}
