// The host's part: the spell prefabs and the SpellList asset, as the editor's files would hold them.
using System.Collections.Generic;
using Fusion;
using Spells;
using Spells.Dark;
using Spells.Gravity;
using Spells.Light;
using Spells.Phantom;
using Spells.Phantom.PhantomSwordSwing;
using UnityEngine;
using UnityEngine.Audio;
using User;
using Utils;
using VFX;
using Xr;

namespace Arena
{
    public static partial class Scenes
    {
        /// <summary>
        /// There are twelve spells, three per element. Each element has a one-rune spell with a 1 s
        /// cooldown and two two-rune variants, "Strong" and "Defensive", with 2 s cooldowns. The
        /// light beam and gravity field are wrapped in Aim, so the listed prefab is the aim that
        /// spawns them.
        /// </summary>
        private static SpellList SpellList()
        {
            // The entry stores the prefab's NetworkObject. GetComponent returns null for a prefab
            // without one, which is why every spell prefab comes from SpellPrefab.
            SpellList.Spell Spell(GameObject prefab, float cooldown, params string[] runes) => new SpellList.Spell()
                .Set("spellPrefab", prefab.GetComponent<NetworkObject>()).Set("cooldown", cooldown).Set("runeNames", runes);
            return ScriptableObject.CreateInstance<SpellList>().Set("spells", new[]
            {
                Spell(DarkProjectiles(), 1f, "Dark"),
                Spell(DarkFountain(), 2f, "Dark", "Strong"),
                Spell(Grenade("DarkSmokeGrenade", typeof(DarkSmokeGrenade)), 2f, "Dark", "Defensive"),
                Spell(Aim("LightBeamAim", LightBeam(), false), 1f, "Light"),
                Spell(Grenade("LightFlashBang", typeof(LightFlashBang)), 2f, "Light", "Strong"),
                Spell(HealingField(), 2f, "Light", "Defensive"),
                Spell(GravityProjectile(), 1f, "Gravity"),
                Spell(GravityMeteor(), 2f, "Gravity", "Strong"),
                Spell(Aim("GravityFieldAim", GravityField(), true), 2f, "Gravity", "Defensive"),
                Spell(Phantom("PhantomWeapon", null), 1f, "Phantom"),
                Spell(Phantom("PhantomSword", typeof(PhantomSword)), 2f, "Phantom", "Strong"),
                Spell(Phantom("PhantomShield", typeof(PhantomShield)), 2f, "Phantom", "Defensive")
            });
        }

        /// <summary>
        /// Every spell prefab gets a NetworkObject. The spell list and the fields that take
        /// NetworkObject prefabs (darkProjectilePrefab, meteorPrefab, spellPrefab) read that
        /// component.
        /// </summary>
        private static GameObject SpellPrefab(string name)
        {
            GameObject prefab = GameObject.CreatePrefab(name);
            prefab.AddComponent<NetworkObject>();
            return prefab;
        }

        /// <summary>
        /// Each call returns a new list holding only the master group.
        /// </summary>
        private static List<AudioMixerGroup> Groups() => new() { _master };

        /// <summary>
        /// The size is read by collider type. A box uses the whole vector, while a sphere uses only
        /// x as its radius, so Vector3.one * 0.1f gives a 0.1 radius. Other collider types only
        /// become triggers.
        /// </summary>
        private static T Trigger<T>(GameObject go, Vector3 size) where T : Collider
        {
            var collider = go.AddComponent<T>();
            collider.isTrigger = true;
            if (collider is BoxCollider box) box.size = size;
            if (collider is SphereCollider sphere) sphere.radius = size.x;
            return collider;
        }

        /// <summary>
        /// The despawn effect is a standalone particle prefab that does not play on awake and
        /// destroys itself when it stops.
        /// </summary>
        private static void DespawnOnBorder(GameObject spell) =>
            spell.AddComponent<DespawnOnBorder>().Set("despawnEffect", Particles("BorderDespawnEffect", null, false));

        /// <summary>
        /// This builds two prefabs: the bolt, and the spell that holds the bolt as
        /// darkProjectilePrefab. Only the spell is returned to the list.
        /// </summary>
        private static GameObject DarkProjectiles()
        {
            GameObject bolt = SpellPrefab("DarkProjectile");
            Trigger<SphereCollider>(bolt, Vector3.one * 0.1f);
            ParticleSystem trail = Particles("BoltTrail", bolt);
            trail.loop = true;
            ParticleSystem.MainModule main = trail.main;
            // The Callback stop action sends OnParticleSystemStopped to scripts on the trail's own
            // object. The garbage collector added next sits there and is given the bolt as
            // aliveCheck.
            main.stopAction = ParticleSystemStopAction.Callback;
            trail.gameObject.AddComponent<ParticleSystemGarbageCollector>().Set("aliveCheck", bolt);
            bolt.AddComponent<SaveParticleSystemsOnDestroy>();
            // Each bolt deals 5 damage at speed 15. Its hit particles are a standalone prefab.
            bolt.AddComponent<DarkProjectile>().Set("hitParticleSystem", Particles("DarkHitParticles")).Set("damage", 5f)
                .Set("speed", 15f).Set("darkAudioMixerGroups", Groups()).Set("hitAudioClip", Clip("DarkHit")).Set("hitVolume", 0.8f);
            DespawnOnBorder(bolt);
            GameObject spell = SpellPrefab("DarkProjectilesSpell");
            spell.AddComponent<CooldownTrigger>();
            // The spell shares the bolt's settings for audio groups and volume (0.8) and adds a
            // spread of 3.
            spell.AddComponent<DarkProjectilesSpell>().Set("darkProjectilePrefab", bolt.GetComponent<NetworkObject>())
                .Set("darkAudioMixerGroups", Groups()).Set("spawnAudioClip", Clip("DarkCast")).Set("spawnVolume", 0.8f)
                .Set("spread", 3f);
            return spell;
        }

        private static GameObject DarkFountain()
        {
            GameObject fountain = SpellPrefab("DarkFountain");
            fountain.AddComponent<CooldownTrigger>();
            // No centre is set, so the 1.5 × 4 × 1.5 box is centred on the origin and spans y -2
            // to 2.
            Trigger<BoxCollider>(fountain, new Vector3(1.5f, 4f, 1.5f));
            // The fountain deals 25 damage, with 1.5 s until spawn and 1 s until despawn.
            fountain.AddComponent<DarkFountain>().Set("damage", 25f).Set("timeTillSpawn", 1.5f).Set("timeTillDespawn", 1f);
            Particles("FountainParticles", fountain);
            return fountain;
        }

        /// <summary>A grenade to grab and throw (GrenadeBase) with its explosion's component.</summary>
        private static GameObject Grenade(string name, System.Type explosion)
        {
            GameObject grenade = SpellPrefab(name);
            var body = grenade.AddComponent<Rigidbody>();
            // The body starts kinematic.
            body.isKinematic = true;
            Trigger<SphereCollider>(grenade, Vector3.one * 0.1f);
            Effect(grenade, "followControllerLocalVisual");
            GameObject visual = Child(grenade, "Visual");
            visual.AddComponent<MeshRenderer>();
            // FollowController is given the child visual. A grenade despawns after 10 s whether or
            // not it was thrown.
            grenade.AddComponent<FollowController>().Set("visual", visual);
            grenade.AddComponent<TimedDespawn>().Set("secondsTillDespawn", 10f);
            var collisionSource = grenade.AddComponent<AudioSource>();
            collisionSource.clip = Clip("GrenadeCollision");
            // The effect is created without a target. Its start listener is added only after
            // GrenadeBase exists, because the listener needs that component. The listener passes
            // the collision AudioSource as the argument of PlayCollisionSound.
            NetworkedEffect collisionEffect = Effect(grenade, "grenadeCollision");
            var grenadeBase = grenade.AddComponent<GrenadeBase>().Set("timeToExplosionInSeconds", 2f)
                .Set("spawnParticleSystem", Particles("SpawnParticles", grenade, false));
            collisionEffect.OnEffectStart.AddPersistentListener(grenadeBase, "PlayCollisionSound", collisionSource);
            DespawnOnBorder(grenade);
            // The component type comes from the caller. Only DarkSmokeGrenade gets the smoke
            // fields. The else branch sets the flash-bang field names, which in SpellList serves
            // LightFlashBang.
            Component component = grenade.AddComponent(explosion);
            if (component is DarkSmokeGrenade smoke)
            {
                // The smoke grenade gets a second AudioSource for its explosion, separate from the
                // collision source above.
                var explosionSource = grenade.AddComponent<AudioSource>();
                explosionSource.clip = Clip("SmokeExplosion");
                // The idle particles sit under the visual and loop. They play on awake because
                // their parent is not null.
                ParticleSystem idle = Particles("IdleParticles", visual);
                idle.loop = true;
                smoke.Set("maxSmokeTime", 5f).Set("smokeParticleSystem", Particles("SmokeParticles", grenade, false))
                    .Set("idleParticleSystem", idle).Set("explosionAudioSource", explosionSource);
            }
            else
            {
                // The flash bang uses two mixer groups: the list from Groups() for the bang and
                // _master alone for the tinnitus sound. Tinnitus reaches up to 10 m.
                component.Set("maxFlashTime", 3f).Set("dotProductThreshold", 0.5f).Set("audioMixerGroups", Groups())
                    .Set("audioClip", Clip("FlashBang")).Set("audioVolume", 1f).Set("maxTinitusDistance", 10f)
                    .Set("audioMixerGroupTinitus", _master).Set("audioClipTinitus", Clip("Tinnitus")).Set("audioVolumeTinitus", 0.6f);
            }

            return grenade;
        }

        /// <summary>An aim that follows the hand that drew the runes and casts the spell with the trigger.</summary>
        private static GameObject Aim(string name, GameObject spell, bool spawnOnEndOfRaycast)
        {
            // The aim follows the controller and carries the cooldown trigger, while the spell it
            // spawns carries its own.
            GameObject aim = SpellPrefab(name);
            Effect(aim, "followControllerLocalVisual");
            aim.AddComponent<FollowController>().Set("Following", (NetworkBool)true);
            aim.AddComponent<CooldownTrigger>();
            GameObject ray = Child(aim, "Ray");
            ray.AddComponent<MeshRenderer>();
            GameObject indicator = Child(aim, "HitIndicator");
            indicator.AddComponent<MeshRenderer>();
            // spawnOnEndOfRaycast is true for the gravity field and false for the light beam. The
            // ray starts at the aim's transform and reaches 30 m against GroundLayer. SpellSpawn
            // is a child at the aim's origin.
            aim.AddComponent<AimSpell>().Set("spellPrefab", spell.GetComponent<NetworkObject>()).Set("ray", ray)
                .Set("spawnOnEndOfRaycast", spawnOnEndOfRaycast).Set("raycastTransform", aim.transform)
                .Set("maxRaycastDistance", 30f).Set("raycastLayer", GroundLayer).Set("raycastHitIndicator", indicator.transform)
                .Set("spellSpawnTransform", Child(aim, "SpellSpawn").transform);
            return aim;
        }

        private static GameObject LightBeam()
        {
            GameObject beam = SpellPrefab("LightBeamSpell");
            beam.AddComponent<CooldownTrigger>();
            // The beam gets the same border visual as the player's head.
            beam.AddComponent<BorderInstanceHandler>().Set("borderPrefab", _border);
            GameObject shaft = Child(beam, "Beam");
            // The shaft is scaled to 0.2 × 0.2 × 1. The 1 × 1 × 2 box under it therefore measures
            // 0.2 × 0.2 × 2 relative to the beam, spanning z -1 to 1. The tip at local z 1 sits at
            // the far end.
            shaft.transform.localScale = new Vector3(0.2f, 0.2f, 1f);
            GameObject beamCollider = Child(shaft, "BeamCollider");
            Trigger<BoxCollider>(beamCollider, new Vector3(1, 1, 2));
            // Trigger events fire on this collider child, so the propagate component sits here
            // rather than on the beam root.
            beamCollider.AddComponent<OnTriggerEnterPropagate>();
            GameObject vfx = Child(shaft, "BeamVisual");
            vfx.AddComponent<MeshRenderer>();
            beam.AddComponent<LightBeamSpell>().Set("fadeOutTime", 1f).Set("spellTransform", shaft.transform)
                .Set("vfxGameObject", vfx).Set("damage", 20f).Set("tip", Child(shaft, "Tip", new Vector3(0, 0, 1)).transform)
                .Set("audioMixerGroups", Groups()).Set("audioClip", Clip("LightBeam")).Set("audioVolume", 0.8f);
            return beam;
        }

        private static GameObject HealingField()
        {
            GameObject field = SpellPrefab("LightHealingField");
            field.AddComponent<CooldownTrigger>();
            // The field heals 10 per second, with a duration of 5 s.
            field.AddComponent<LightHealingField>().Set("duration", 5f).Set("healPerSecond", 10f);
            // The area is centred 1 m up and is 2 tall, so it spans 0 to 2 above the field's
            // origin on a 3 × 3 footprint. It forwards both enter and exit.
            GameObject area = Child(field, "HealingArea", new Vector3(0, 1, 0));
            Trigger<BoxCollider>(area, new Vector3(3, 2, 3));
            area.AddComponent<OnTriggerEnterPropagate>();
            area.AddComponent<OnTriggerExitPropagate>();
            return field;
        }

        private static GameObject GravityProjectile()
        {
            GameObject projectile = SpellPrefab("GravityProjectile");
            // Unlike the dark bolts, this projectile is itself the listed spell and carries the
            // cooldown trigger.
            projectile.AddComponent<CooldownTrigger>();
            Trigger<SphereCollider>(projectile, Vector3.one * 0.15f);
            // The hit particles do not play on awake. The "hitEffect" start plays them.
            Effect(projectile, "hitEffect", Particles("GravityHitParticles", projectile, false), "Play");
            Particles("GravityTrail", projectile).loop = true;
            projectile.AddComponent<SaveParticleSystemsOnDestroy>();
            projectile.AddComponent<GravityProjectile>().Set("damage", 10f).Set("hitAudioMixerGroups", Groups())
                .Set("hitAudioClip", Clip("GravityHit")).Set("hitAudioVolume", 0.8f);
            DespawnOnBorder(projectile);
            return projectile;
        }

        private static GameObject GravityMeteor()
        {
            GameObject meteor = SpellPrefab("Meteor");
            // The meteor sits on MeteorLayer, so the collision rule from Register keeps it apart
            // from the border.
            meteor.layer = MeteorLayer;
            Trigger<SphereCollider>(meteor, Vector3.one * 0.5f);
            GameObject visual = Child(meteor, "MeteorVisual");
            visual.AddComponent<MeshRenderer>();
            ParticleSystem trail = Particles("MeteorTrail", meteor, false);
            trail.loop = true;
            Effect(meteor, "meteorTrail", trail, "Play", "Stop");
            // "hideMeteor" calls SetActive(false) on the visual when it starts and has no stop
            // action.
            Effect(meteor, "hideMeteor", visual, "SetActive", null, false);
            meteor.AddComponent<GravityMeteorHit>();

            // The returned spell is a separate prefab that holds the meteor as meteorPrefab,
            // together with the hit marker and its two effects.
            GameObject spell = SpellPrefab("GravityMeteor");
            spell.AddComponent<CooldownTrigger>();
            GameObject hit = Child(spell, "HitMarker");
            Effect(hit, "hitEffect", Particles("MeteorImpact", hit, false), "Play");
            ParticleSystem indicator = Particles("HitIndicator", hit);
            indicator.loop = true;
            Effect(hit, "hitIndicatorEffect", indicator, "Play", "Stop");
            // The meteor spawns 12 up and deals 30 damage. It waits 1 s to spawn, 1.5 s to impact
            // and 1 s to despawn.
            spell.AddComponent<GravityMeteor>().Set("meteorPrefab", meteor.GetComponent<NetworkObject>()).Set("hit", hit.transform)
                .Set("spawnHeight", 12f).Set("damage", 30f).Set("timeTillSpawn", 1f).Set("timeTillImpact", 1.5f)
                .Set("timeTillDespawn", 1f).Set("deflectionAcceleration", 1f);
            return spell;
        }

        private static GameObject GravityField()
        {
            GameObject field = SpellPrefab("GravityField");
            field.AddComponent<CooldownTrigger>();
            // The trigger flag is set through Set, and the box is then fetched again by
            // GetComponent to size it.
            field.AddComponent<BoxCollider>().Set("isTrigger", true);
            // The box is 6 tall and centred at y = 3, so it spans 0 to 6 above the origin on a 4 ×
            // 4 footprint.
            field.GetComponent<BoxCollider>().size = new Vector3(4, 6, 4);
            field.GetComponent<BoxCollider>().center = new Vector3(0, 3, 0);
            field.AddComponent<GravityField>().Set("lifeTime", 5f);
            Particles("GravityFieldParticles", field).loop = true;
            return field;
        }

        /// <summary>A phantom to grab (PhantomBase, PhantomWeapon), or a sword, or a shield.</summary>
        private static GameObject Phantom(string name, System.Type kind)
        {
            GameObject phantom = SpellPrefab(name);
            // The body is kinematic, and the sphere trigger of radius 0.15 is the collider held by
            // the hand.
            phantom.AddComponent<Rigidbody>().isKinematic = true;
            Trigger<SphereCollider>(phantom, Vector3.one * 0.15f);
            phantom.AddComponent<CooldownTrigger>();
            Effect(phantom, "followControllerLocalVisual");
            GameObject visual = Child(phantom, "Visual");
            visual.AddComponent<MeshRenderer>();
            // Held, a weapon points along the controller; a shield stands upright.
            phantom.AddComponent<FollowController>().Set("visual", visual).Set("eulerX", kind == typeof(PhantomShield) ? 0f : 90f);
            phantom.AddComponent<TimedDespawn>().Set("secondsTillDespawn", 10f);
            // The phantom hovers 1.2 above the ground and despawns 2 s after a drop. All three
            // kinds share these settings.
            phantom.AddComponent<PhantomBase>().Set("heightAboveGround", 1.2f).Set("timeTillDespawnAfterDrop", 2f)
                .Set("spawnParticleSystem", Particles("PhantomSpawn", phantom, false)).Set("despawnedAudioMixerGroups", Groups())
                .Set("despawnedAudioClip", Clip("PhantomDespawn")).Set("despawnedAudioVolume", 0.8f);
            // The shield returns early, so it gets no blade, swing effect or PhantomWeapon.
            if (kind == typeof(PhantomShield))
            {
                // The shield area is centred 0.6 up and measures 1.2 × 1.2 × 0.3.
                GameObject area = Child(phantom, "ShieldArea", new Vector3(0, 0.6f, 0));
                Trigger<BoxCollider>(area, new Vector3(1.2f, 1.2f, 0.3f));
                area.AddComponent<OnTriggerEnterPropagate>();
                // Its own body keeps the shield's contacts from reaching the grab collider's handlers.
                area.AddComponent<Rigidbody>().isKinematic = true;
                phantom.AddComponent<PhantomShield>().Set("despawnParticleSystem", Particles("ShieldDespawn"));
                return phantom;
            }

            // The blade is 1 tall and centred 0.6 up, so it spans 0.1 to 1.1 above the phantom's
            // origin.
            GameObject blade = Child(phantom, "Blade", new Vector3(0, 0.6f, 0));
            Trigger<BoxCollider>(blade, new Vector3(0.1f, 1f, 0.1f));
            blade.AddComponent<OnTriggerEnterPropagate>();
            // Its own body keeps the blade's contacts from reaching the grab collider's handlers.
            blade.AddComponent<Rigidbody>().isKinematic = true;
            ParticleSystem swingTrail = Particles("SwingTrail", visual, false);
            // The swing trail lives under the visual and does not play on awake. The "swing"
            // effect calls PlayLocal on this component, which GetComponent finds because it was
            // added just before.
            phantom.AddComponent<ManageLocalEffect>().Set("particle", swingTrail);
            phantom.AddComponent<PhantomWeapon>().Set("damageOnHit", 20f).Set("swingSpeed", 1.5f)
                .Set("despawnParticleSystem", Particles("PhantomDespawnParticles"))
                .Set("swingNetworkedEffect", Effect(phantom, "swing", phantom.GetComponent<ManageLocalEffect>(), "PlayLocal"));
            // A null kind is the plain weapon and ends here. The sword goes on to build its slice
            // prefab.
            if (kind == null) return phantom;
            // The slice is built through SpellPrefab, so it is networked. The sword stores it as a
            // GameObject, not as a NetworkObject.
            GameObject slice = SpellPrefab("PhantomSwordSlice");
            slice.AddComponent<Rigidbody>().isKinematic = true;
            slice.AddComponent<PhantomSwordSwing>().Set("movementSpeed", 8f).Set("despawnedAudioMixerGroups", Groups())
                .Set("despawnedAudioClip", Clip("SliceEnd")).Set("despawnedAudioVolume", 0.8f);
            // Two children share a 1 × 0.1 × 0.3 trigger box. This one deals 15 damage to players,
            // and the next one carries the rigidbody handler.
            GameObject hurt = Child(slice, "PlayerCollider");
            Trigger<BoxCollider>(hurt, new Vector3(1f, 0.1f, 0.3f));
            hurt.AddComponent<PhantomSwordSwingPlayerCollider>().Set("damageOnHit", 15f);
            GameObject solid = Child(slice, "RigidbodyCollider");
            Trigger<BoxCollider>(solid, new Vector3(1f, 0.1f, 0.3f));
            solid.AddComponent<PhantomSwordSwingRigidbodyCollider>();
            DespawnOnBorder(slice);
            phantom.AddComponent<PhantomSword>().Set("swordSlicePrefab", slice);
            return phantom;
        }
    }
}
