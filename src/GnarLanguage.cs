/*
 * Registers every English display string through R2API's LanguageAPI and records each token in a
 * set. Verify later uses that set to report any skill or skin token that was never registered.
 * Register must run before the skills and skins are created, and Verify after them, since Verify
 * reads the skill definitions from GnarSkills and the skin list from the asset manifest. Missing
 * tokens are only logged as an error, and nothing is thrown.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace GnarSurvivor
{
    internal static class GnarLanguage
    {
        /// <summary>
        /// Holds each token passed to Add. Duplicates collapse into one entry, which is fine
        /// because Verify only checks membership.
        /// </summary>
        static readonly HashSet<string> registered = new HashSet<string>();

        static void Add(string token, string value)
        {
            R2API.LanguageAPI.Add(token, value);
            registered.Add(token);
        }

        public static void Register()
        {
            // Every token is this prefix plus a suffix, so "GNAR_" + "NAME" gives "GNAR_NAME", the
            // baseNameToken that GnarBody sets on the body.
            var p = "GNAR_";

            Add(p + "NAME", "Gnar");
            Add(p + "SUBTITLE", "The Missing Link");
            // Rich text: the style and color tags format the text, and each \r\n\r\n leaves a
            // blank line between tips.
            Add(p + "DESCRIPTION",
                "Gnar is a cheerful little yordle who gets <style=cDeath>very angry</style> and becomes a rampaging giant." +
                "<color=#CCD3E0>" +
                "\r\n\r\n< ! > Mini Gnar is fast and ranged: keep your Boomerang in the air and catch it to speed up your cooldowns." +
                "\r\n\r\n< ! > Dealing and taking damage builds <style=cIsDamage>Rage</style>. At 100 Rage, use GNAR! to transform into Mega Gnar." +
                "\r\n\r\n< ! > Mega Gnar is tanky and hits like a truck, but his Rage drains away. Hit things to keep him big." +
                "\r\n\r\n< ! > Jumping on enemies with Hop makes you bounce higher.</color>\r\n");
            Add(p + "OUTRO_FLAVOR", "..and so he left, still shouting for his rock.");
            Add(p + "OUTRO_FAILURE", "..and so he vanished, mid-sentence, as a yordle does.");

            Add(p + "PASSIVE_NAME", "Rage Gene");
            Add(p + "PASSIVE_DESC", "Dealing and taking damage builds <style=cIsDamage>Rage</style>. At <style=cIsDamage>100 Rage</style> Gnar can transform into <style=cDeath>Mega Gnar</style>. Mega Gnar gains <style=cIsHealing>bonus health</style>, <style=cIsDamage>damage</style> and <style=cIsUtility>armor</style> and <style=cIsHealing>heals 1.2% of his maximum health</style> when he hits, but his Rage drains until he shrinks back.");

            Add(p + "PRIMARY_BOOMERANG_NAME", "Boomerang Throw");
            Add(p + "PRIMARY_BOOMERANG_DESC", "Throw a boomerang for <style=cIsDamage>260% damage</style> that <style=cIsUtility>slows</style>. It flies back for <style=cIsDamage>160% damage</style>. Catching it reduces your other cooldowns by <style=cIsUtility>0.75s</style> and builds <style=cIsDamage>Rage</style>.");
            Add(p + "SECONDARY_HYPER_NAME", "Hyper");
            Add(p + "SECONDARY_HYPER_DESC", "Get <style=cIsUtility>Hyper</style> for 5 seconds: <style=cIsDamage>+45% attack speed</style>, <style=cIsUtility>+25% movement speed</style>, and Boomerang Throw hits <style=cIsDamage>50% harder</style>. Every <style=cIsDamage>third hit</style> on the same enemy bursts for <style=cIsDamage>120% damage plus 8% of its maximum health</style> (up to 600% damage).");
            Add(p + "UTILITY_HOP_NAME", "Hop");
            Add(p + "UTILITY_HOP_DESC", "Leap forward. Landing on an enemy <style=cIsUtility>bounces</style> Gnar higher and deals <style=cIsDamage>180% damage</style> in a small area; landing on the ground deals <style=cIsDamage>90%</style>.");
            Add(p + "SPECIAL_TRANSFORM_NAME", "GNAR!");
            Add(p + "SPECIAL_TRANSFORM_DESC", "<style=cIsDamage>Requires 100 Rage.</style> Transform into <style=cDeath>Mega Gnar</style>, knocking back and <style=cIsUtility>stunning</style> nearby enemies for <style=cIsDamage>300% damage</style>.");

            Add(p + "PRIMARY_BOULDER_NAME", "Boulder Toss");
            Add(p + "PRIMARY_BOULDER_DESC", "Hurl a boulder that explodes on impact for <style=cIsDamage>560% damage</style> in a large area and <style=cIsUtility>slows</style> enemies.");
            Add(p + "SECONDARY_WALLOP_NAME", "Wallop");
            Add(p + "SECONDARY_WALLOP_DESC", "Smash the ground in front of you for <style=cIsDamage>600% damage</style> and <style=cIsUtility>stun</style> enemies.");
            Add(p + "UTILITY_CRUNCH_NAME", "Crunch");
            Add(p + "UTILITY_CRUNCH_DESC", "Leap and slam down for <style=cIsDamage>420% damage</style>, <style=cIsUtility>slowing</style> enemies around the impact.");
            Add(p + "SPECIAL_GNAR_NAME", "GNAR!");
            Add(p + "SPECIAL_GNAR_DESC", "Roar, <style=cIsUtility>knocking back</style> and <style=cIsUtility>stunning</style> everything around you for <style=cIsDamage>900% damage</style>.");

            Add(p + "KEYWORD_RAGE", "<style=cKeywordName>Rage</style><style=cSub>Built by dealing and taking damage. Spend it on GNAR! to become Mega Gnar.</style>");
            Add(p + "BUFF_RAGE_NAME", "Rage");
            Add(p + "BUFF_RAGE_DESC", "The more Rage, the closer Gnar is to going big.");
            // Registers one token per manifest skin, "GNAR_SKIN_" plus its index, holding that
            // skin's manifest name. GnarBody.AddSkins builds its NameToken in the same form.
            foreach (var skin in Data.GnarAssets.Manifest.skins) Add(p + "SKIN_" + skin.index, skin.name);
        }

        public static void Verify()
        {
            var missing = new List<string>();
            // Null or empty tokens are skipped, so a skill with no description token is not
            // reported.
            void Check(string token) { if (!string.IsNullOrEmpty(token) && !registered.Contains(token)) missing.Add(token); }

            // Covers the four Mini and four Mega skill slots. A def that is null is skipped
            // instead of being reported.
            foreach (var def in new SkillDef[] {
                GnarSkills.MiniPrimary, GnarSkills.MiniSecondary, GnarSkills.MiniUtility, GnarSkills.MiniSpecial,
                GnarSkills.MegaPrimary, GnarSkills.MegaSecondary, GnarSkills.MegaUtility, GnarSkills.MegaSpecial })
            {
                if (def) { Check(def.skillNameToken); Check(def.skillDescriptionToken); }
            }
            foreach (var skin in Data.GnarAssets.Manifest.skins) Check("GNAR_SKIN_" + skin.index);

            // Logs one error line that lists all the missing tokens, comma-separated. Nothing is
            // logged when the list is empty.
            if (missing.Count > 0)
                GnarPlugin.Log.LogError("unregistered language tokens: " + string.Join(", ", missing));
        }
    }
}
