/*
 * Creates the mod's four buff definitions, registers them as game content and keeps them in static
 * fields for other code to read. Icons come from GnarAssets, so Init must run after that is
 * initialised. Only RageBuff can stack, and CatchBuff is hidden and has no icon.
 */
using RoR2;
using UnityEngine;

namespace GnarSurvivor
{
    public static class GnarContent
    {
        public static BuffDef MegaBuff;
        public static BuffDef RageBuff;
        public static BuffDef HyperBuff;
        public static BuffDef CatchBuff;

        public static void Init()
        {
            RageBuff = NewBuff("bdGnarRage", new Color(1f, 0.45f, 0.12f), true, Data.GnarAssets.GetIcon("icons/gnar_square.png"));
            MegaBuff = NewBuff("bdGnarMega", new Color(0.85f, 0.2f, 0.1f), false, Data.GnarAssets.GetIcon("icons/gnarbig_square.png"));
            HyperBuff = NewBuff("bdGnarHyper", new Color(1f, 0.85f, 0.2f), false, Data.GnarAssets.GetIcon("icons/gnar_circle.png"));
            CatchBuff = NewBuff("bdGnarCatch", Color.white, false, null);
            // Set after NewBuff returns, because NewBuff always sets isHidden to false.
            CatchBuff.isHidden = true;
        }

        static BuffDef NewBuff(string name, Color color, bool stack, Sprite icon)
        {
            var buff = ScriptableObject.CreateInstance<BuffDef>();
            buff.name = name;
            buff.buffColor = color;
            buff.canStack = stack;
            buff.isDebuff = false;
            buff.isHidden = false;
            buff.iconSprite = icon;
            R2API.ContentAddition.AddBuffDef(buff);
            return buff;
        }
    }
}
