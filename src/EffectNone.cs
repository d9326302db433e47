/*
 * Blank effect: it keeps no settings, reports zero colours used, and Render draws nothing, so the
 * buffer shows only what ResetState leaves.
 */
namespace ZenriVel.PixelEditor.Effects
{
    internal sealed class EffectNone : EffectBaseLOR
    {
        #region common code

        public override string Parms2String()
        {
            return "";
        }

        public override void String2Parms(string parmString)
        {
        }

        public override void ResetParms()
        {
        }

        public override void ResetState(bool newEffect)
        {
            // A new effect clears the buffer when one is attached; with a null buffer nothing
            // happens.
            if ( newEffect && buffer != null)
            {
                buffer.Clear();
            }
        }


        #endregion //common code

        #region effect code

        public override int MaxColorsUsed
        {
            get
            {
                return 0;
            }
        }

        public override void Render()
        {
        }

        #endregion //effect code
    }
}
