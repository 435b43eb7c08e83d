// The start: does the host's part (BepInEx loads the plug-in, the game spawns the survivor and an enemy),
// then takes typed commands, one per line, so every job of the plug-in can be run by hand.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using GnarSurvivor;
using GnarSurvivor.Model;
using RoR2;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using Object = UnityEngine.Object;

static class Program
{
    /// <summary>
    /// Numbers are parsed with the invariant culture, so "1.5" reads the same whatever the
    /// machine's locale is.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// The spawned survivor body: every command acts on it, and Name and FirstEnemy tell it apart
    /// from the enemies by comparing against it.
    /// </summary>
    static CharacterBody gnar;
    static SurvivorDef survivor;
    static BaseUnityPlugin plugin;
    /// <summary>
    /// Counts the enemies spawned so far; it is incremented before use, so the opening enemy is
    /// named Enemy1 and the next one Enemy2.
    /// </summary>
    static int enemies;

    static void Main()
    {
        // The config path is set before the plug-in loads, because the plug-in's config file is
        // placed under it.
        Paths.ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "config");
        plugin = Chainloader.LoadPlugin(Path.Combine(AppContext.BaseDirectory, "GnarSurvivor.dll"));
        // First throws when no survivor is cached as "Gnar", so the plug-in must already have
        // registered it by this point.
        survivor = SurvivorCatalog.allSurvivorDefs.First(s => s.cachedName == "Gnar");
        gnar = Spawn(survivor.bodyPrefab, Vector3.zero, TeamIndex.Player);
        Enemy(0f, 12f, 0f);
        // Prints every server damage event, with the victim's health as it stands after the hit.
        GlobalEventManager.onServerDamageDealt += r => Console.WriteLine($"  {Name(r.attackerBody)} hit {Name(r.victimBody)} for {r.damageDealt:0.#} ({r.victimBody.healthComponent.health:0.#}/{r.victimBody.maxHealth:0.#})");
        // One short step lets the new bodies run their first update before any command reads them.
        Engine.Step(0.02f);
        Console.WriteLine($"Gnar spawned at 0 0; an enemy at 0 12. Type a command (unknown input lists them).");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Empty entries are dropped, so repeated spaces never produce empty arguments.
            var a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) continue;
            if (a[0] == "quit") break;
            // Any failure, such as a missing argument or a number that will not parse, prints its
            // message and the usage text, and the loop keeps reading.
            try { Run(a, line); } catch (Exception e) { Console.WriteLine($"  error: {e.Message}\n{Usage}"); }
        }
        // The game closing destroys the plug-in's object; its OnDestroy stops the sound.
        Object.DestroyImmediate(plugin.gameObject);
    }

    const string Usage = "  commands: press primary|secondary|utility|special, wait SECONDS, move X Z, aim X Y Z, enemy X Z [HEALTH], hurt AMOUNT, skin N, item NAME, loadout, set SECTION/KEY = VALUE, timescale X, status, quit";

    static float F(string s) => float.Parse(s, Inv);
    /// <summary>
    /// The Unity bool test gives "?" for a null or destroyed body, such as a dead attacker.
    /// </summary>
    static string Name(CharacterBody b) => !b ? "?" : b == gnar ? "Gnar" : b.name;

    static CharacterBody Spawn(GameObject prefab, Vector3 at, TeamIndex team)
    {
        var go = Object.Instantiate(prefab, at, Quaternion.identity);
        go.GetComponent<TeamComponent>().teamIndex = team;
        return go.GetComponent<CharacterBody>();
    }

    static void Enemy(float x, float z, float health)
    {
        var e = Spawn(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), new Vector3(x, 0f, z), TeamIndex.Monster);
        e.name = "Enemy" + ++enemies;
        // A positive health replaces the base maximum, and RecalculateStats carries it into
        // maxHealth before current health is filled; "enemy 3 4 50" gives an enemy at 3 4 with 50
        // health, while 0 keeps the prefab's own health.
        if (health > 0f) { e.baseMaxHealth = health; e.RecalculateStats(); e.healthComponent.health = health; }
        Console.WriteLine($"  {e.name} at {x} {z}, health {e.healthComponent.health:0.#}");
    }

    /// <summary>
    /// The first living body other than Gnar, in instance-list order; null when every enemy is
    /// dead.
    /// </summary>
    static CharacterBody FirstEnemy() => CharacterBody.readOnlyInstancesList.FirstOrDefault(b => b != gnar && b.healthComponent.alive);

    static void Run(string[] a, string line)
    {
        var slots = gnar.skillLocator;
        switch (a[0])
        {
            case "press":
                // A dead Gnar's skill input stops with him.
                if (!gnar.healthComponent.alive) { Console.WriteLine("  Gnar is dead"); break; }
                // The slot is chosen by matching the name's position in the second array; an
                // unknown name gives index -1, the array access throws, and Main prints the usage.
                var slot = new[] { slots.primary, slots.secondary, slots.utility, slots.special }[Array.IndexOf(new[] { "primary", "secondary", "utility", "special" }, a[1])];
                // The skill def is read before execution, so the report names the skill that was
                // pressed.
                var def = slot.skillDef;
                bool ok = slot.ExecuteIfReady();
                // One step lets the skill's state run before the result is printed.
                Engine.Step(0.02f);
                Console.WriteLine($"  {Language.GetString(def.skillNameToken)}: {(ok ? "used" : "not ready")} (icon {def.GetCurrentIcon(slot)?.name})");
                break;
            case "wait":
                // Time advances in steps of 0.1 s with a shorter last step: "wait 0.25" steps 0.1,
                // 0.1, then 0.05. The 1e-4 bound absorbs float rounding, so no tiny extra step is
                // taken.
                for (float left = F(a[1]); left > 1e-4f; left -= 0.1f)
                {
                    // The buff and form are sampled before each step, so a change is reported
                    // once, in the step where it happens.
                    bool caught = gnar.HasBuff(GnarContent.CatchBuff); string form = Form();
                    Engine.Step(Mathf.Min(0.1f, left));
                    if (!caught && gnar.HasBuff(GnarContent.CatchBuff)) Console.WriteLine("  boomerang caught");
                    if (form != Form()) Console.WriteLine("  now " + Form());
                }
                foreach (var p in RoR2.Projectile.ProjectileController.instancesList) Console.WriteLine($"  {p.name} at {Pos(p.transform.position)}");
                Console.WriteLine($"  {Form()}, rage {gnar.GetBuffCount(GnarContent.RageBuff)}, at {Pos(gnar.transform.position)}");
                break;
            // The vector is normalized, so only direction counts: "move 3 4" gives 0.6 0 0.8, and
            // "move 0 0" gives zero, which stops the movement.
            case "move": gnar.inputBank.moveVector = new Vector3(F(a[1]), 0f, F(a[2])).normalized; Console.WriteLine("  moving " + Pos(gnar.inputBank.moveVector)); break;
            case "aim": gnar.inputBank.aimDirection = new Vector3(F(a[1]), F(a[2]), F(a[3])).normalized; Console.WriteLine("  aiming " + Pos(gnar.inputBank.aimDirection)); break;
            case "enemy": Enemy(F(a[1]), F(a[2]), a.Length > 3 ? F(a[3]) : 0f); break;
            case "hurt":
                var by = FirstEnemy();
                if (!by) { Console.WriteLine("  no enemy left to hit Gnar"); break; }
                // The damage is credited to the first living enemy, so it counts as an enemy hit;
                // the rage count printed afterwards shows how the plug-in reacted.
                gnar.healthComponent.TakeDamage(new DamageInfo { damage = F(a[1]), attacker = by ? by.gameObject : null, procCoefficient = 1f, position = gnar.transform.position });
                Console.WriteLine($"  rage {gnar.GetBuffCount(GnarContent.RageBuff)}");
                break;
            case "skin":
                var msc = gnar.modelLocator.modelTransform.GetComponent<ModelSkinController>();
                msc.ApplySkin(int.Parse(a[1]));
                // One step lets the model controller apply the skin before its index is read.
                Engine.Step(0.02f);
                Console.WriteLine($"  skin {GnarModelController.Of(gnar).skinListIndex} of {msc.skins.Length}");
                break;
            case "item":
                // An unknown name gives ItemIndex.None and nothing is given.
                var item = ItemCatalog.FindItemIndex(a[1]);
                if (item == ItemIndex.None) { Console.WriteLine("  no such item"); break; }
                gnar.inventory.GiveItem(item, 1);
                Engine.Step(0.02f);
                var cm = gnar.modelLocator.modelTransform.GetComponent<CharacterModel>();
                // Each display instance for the item is printed with its parent and grandparent
                // names, showing where it attaches.
                foreach (var d in cm.parentedPrefabDisplays.Where(d => d.itemIndex == item)) Console.WriteLine($"  {a[1]} shown on {d.instance.transform.parent.name} under {d.instance.transform.parent.parent.name}");
                break;
            case "loadout": Loadout(); break;
            case "set":
                // "set General/Volume = 0.5" splits into section "General", key "Volume" and value
                // "0.5"; a line without '/' or '=' makes Substring throw, which Main catches.
                int eq = line.IndexOf('='), sl = line.IndexOf('/');
                var entry = plugin.Config[line.Substring(4, sl - 4).Trim(), line.Substring(sl + 1, eq - sl - 1).Trim()];
                entry.SetSerializedValue(line.Substring(eq + 1).Trim());
                Engine.Step(0.02f);
                Console.WriteLine($"  {entry.Definition} = {entry.BoxedValue}");
                break;
            // The step after the change lets it take effect before it is printed.
            case "timescale": Time.timeScale = F(a[1]); Engine.Step(0.02f); Console.WriteLine("  time scale " + Time.timeScale); break;
            case "status": Status(); break;
            default: Console.WriteLine(Usage); break;
        }
    }

    static string Pos(Vector3 v) => $"{v.x:0.##} {v.y:0.##} {v.z:0.##}";
    static string Form() => gnar.HasBuff(GnarContent.MegaBuff) ? "Mega" : "Mini";

    static void Status()
    {
        var hc = gnar.healthComponent;
        Console.WriteLine($"  Gnar at {Pos(gnar.transform.position)}, health {hc.health:0.#}/{gnar.maxHealth:0.#}, level {gnar.level}, damage {gnar.damage:0.##}, attack speed {gnar.attackSpeed:0.##}, move speed {gnar.moveSpeed:0.##}, armor {gnar.armor:0.#}, crit {gnar.crit:0.#}");
        Console.WriteLine($"  {Form()}, rage {gnar.GetBuffCount(GnarContent.RageBuff)}, buffs: {string.Join(", ", gnar.activeBuffsList.Select(b => BuffCatalog.GetBuffDef(b).name + " x" + gnar.GetBuffCount(b)))}");
        foreach (var (n, s) in new[] { ("primary", gnar.skillLocator.primary), ("secondary", gnar.skillLocator.secondary), ("utility", gnar.skillLocator.utility), ("special", gnar.skillLocator.special) })
            Console.WriteLine($"  {n}: {Language.GetString(s.skillDef.skillNameToken)}, stock {s.stock}, cooldown {s.cooldownRemaining:0.##}");
        var mc = GnarModelController.Of(gnar);
        Console.WriteLine($"  animation: {mc.driver.CurrentClipName}");
        // Every other body is listed, dead ones included.
        foreach (var e in CharacterBody.readOnlyInstancesList.Where(b => b != gnar)) Console.WriteLine($"  {e.name} at {Pos(e.transform.position)}: health {e.healthComponent.health:0.#}/{e.maxHealth:0.#}");
    }

    static void Loadout()
    {
        var display = Object.Instantiate(survivor.displayPrefab);
        // One step lets the display's model controller set up its active form and clip before they
        // are read.
        Engine.Step(0.02f);
        var mc = display.GetComponent<GnarModelController>();
        Console.WriteLine($"  display: {mc.Active.root.name} shown, {mc.Active.joints.Length} joints, clip {mc.driver.CurrentClipName}");
        var panel = new GameObject("LoadoutPanel", typeof(RectTransform)).AddComponent<LoadoutPanelController>();
        // The body prefab must be set before Rebuild, which builds the rows for it.
        panel.bodyPrefab = survivor.bodyPrefab;
        panel.Rebuild();
        foreach (Transform row in panel.transform)
        {
            var label = row.Find("SlotLabel").GetComponent<LanguageTextMeshController>().token;
            var scroll = row.Find("GnarSkinScroll");
            // The skin row's buttons sit under GnarSkinScroll when that exists; every other row
            // holds ButtonContainer directly.
            var buttons = (scroll ? scroll : row).Find("ButtonContainer");
            Console.WriteLine($"  {label}: {buttons.childCount} buttons{(label == "LOADOUT_SKIN" ? scroll ? ", scrolls" : ", does not scroll" : "")}");
        }
        // The panel and display are destroyed, so running loadout again does not leave extra
        // copies behind.
        Object.Destroy(panel.gameObject);
        Object.Destroy(display);
    }
}
