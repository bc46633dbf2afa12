// Stand-in for the component that runs the Xbox system services: it attaches the stand-in
// controller and pumps the Guide stand-in each frame.
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
            Guide.Game = game;
            VirtualController.Attach();
        }

        public override void Update(GameTime gameTime)
        {
            VirtualController.Update();
            Guide.Update();
            base.Update(gameTime);
        }
    }
}
