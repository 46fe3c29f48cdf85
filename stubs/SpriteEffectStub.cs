// Stand-in for the engine's compiled sprite effect (shaders/SpriteEffect): no effect compiler is
// served for this platform, so this is MonoGame's own built-in sprite-effect bytecode as a plain
// Effect. Unlike SpriteEffect itself it keeps the MatrixTransform it is given.
using Microsoft.Xna.Framework.Graphics;

public class SpriteEffectStub : Effect
{
    public SpriteEffectStub(GraphicsDevice pDevice) : base(new SpriteEffect(pDevice))
    {
    }
}
