/*
 * The base of the effects in this set: it names their author and leaves the rest to
 * EffectBaseClass.
 */
namespace ZenriVel.PixelEditor.Effects
{
    public abstract class EffectBaseLOR : EffectBaseClass
    {
        public override string Author()
        {
            return "LOR";
        }
    }
}
