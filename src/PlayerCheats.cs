/*
 * Applies the cheat toggles and stat multipliers to the local player's body, driven by the
 * plugin's frame, physics and late callbacks and by the stat hook. Update keeps god mode on the
 * current body on the server, refills cooldowns, and attaches or detaches flight. FixedUpdate
 * restores jumps, and LateUpdate rewrites the move input while flying. godBody, flyBody and
 * flyMotor remember which body was changed, so each change is undone on that same body. Disable
 * turns everything off when the plugin is destroyed.
 */
using RoR2;
using R2API;
using UnityEngine;
using UnityEngine.Networking;

namespace NotCreative
{
    /// <summary>
    /// Player-side cheats: god mode, free flight, no cooldowns, stat tweaks.
    /// </summary>
    internal sealed class PlayerCheats
    {
        public bool GodMode;
        public bool NoCooldowns;
        public bool Fly;
        public bool Noclip;

        /// <summary>
        /// Scales the flight move vector in LateUpdate.
        /// </summary>
        public float FlySpeed = 2f;
        /// <summary>
        /// Each multiplier adds (value − 1) to the matching stat term, so 1 leaves that stat
        /// unchanged. MarkStatsDirty asks the body to recalculate so a change takes effect.
        /// </summary>
        public float MoveSpeedMult = 1f;
        public float DamageMult = 1f;
        public float AttackSpeedMult = 1f;

        private CharacterBody godBody;
        private CharacterBody flyBody;
        private CharacterMotor flyMotor;
        /// <summary>
        /// The motor's air control before flight, restored by RemoveFlight.
        /// </summary>
        private float savedAirControl;
        /// <summary>
        /// Whether collisions are currently off on flyMotor, so SetNoclip only touches the motor on
        /// a real change.
        /// </summary>
        private bool noclipApplied;

        public void Update()
        {
            CharacterBody body = Helpers.LocalBody;
            UpdateGodMode(body);
            if (NoCooldowns && body)
            {
                RefreshCooldowns(body);
            }
            UpdateFlight(body);
        }

        public void FixedUpdate()
        {
            // Reset the jump allowance every physics step so you can fly instead of hop.
            if (flyMotor && flyBody)
            {
                flyMotor.jumpCount = flyBody.maxJumpCount;
            }
        }

        public void LateUpdate()
        {
            // Adds vertical movement while flying: jump rises, left control sinks.
            if (!flyMotor || !flyBody || !flyBody.inputBank || CreativeMenu.IsOpen)
            {
                return;
            }
            InputBankTest inputs = flyBody.inputBank;
            float up = 0f;
            if (inputs.jump.down)
            {
                up += 1f;
            }
            if (Input.GetKey(KeyCode.LeftControl))
            {
                up -= 1f;
            }
            // Moving forward while holding jump gives (0, 1, 1). Its length is over 1, so it is
            // normalized before FlySpeed scales it, giving length 2 at the default speed.
            Vector3 move = inputs.moveVector + Vector3.up * up;
            if (move.sqrMagnitude > 1f)
            {
                move.Normalize();
            }
            inputs.moveVector = move * FlySpeed;
        }

        public void Disable()
        {
            GodMode = false;
            Fly = false;
            Noclip = false;
            // With GodMode now off, this clears god mode on the remembered body.
            UpdateGodMode(Helpers.LocalBody);
            RemoveFlight();
        }

        public void ResetStats()
        {
            MoveSpeedMult = 1f;
            DamageMult = 1f;
            AttackSpeedMult = 1f;
            MarkStatsDirty();
        }

        public void MarkStatsDirty()
        {
            CharacterBody body = Helpers.LocalBody;
            if (body)
            {
                body.MarkAllStatsDirty();
            }
        }

        public void OnGetStatCoefficients(CharacterBody body, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // Only bodies of the local master are changed; other players and monsters pass through
            // untouched.
            if (!body.master || body.master != Helpers.LocalMaster)
            {
                return;
            }
            // Additive with other sources: DamageMult 3 adds 2 to the damage multiplier term.
            args.moveSpeedMultAdd += MoveSpeedMult - 1f;
            args.damageMultAdd += DamageMult - 1f;
            args.attackSpeedMultAdd += AttackSpeedMult - 1f;
        }

        // ---- god mode ----

        private void UpdateGodMode(CharacterBody body)
        {
            // Only the server touches godMode, so on a client godBody stays as it is.
            if (!NetworkServer.active)
            {
                return;
            }
            // Reapplied every frame while on, so a new body after a respawn is covered too.
            if (GodMode && body && body.healthComponent)
            {
                body.healthComponent.godMode = true;
                godBody = body;
            }
            else if (godBody)
            {
                if (godBody.healthComponent)
                {
                    godBody.healthComponent.godMode = false;
                }
                godBody = null;
            }
        }

        // ---- cooldowns ----
        // Skills are refilled where the body has authority; equipment only on the server.

        private static void RefreshCooldowns(CharacterBody body)
        {
            if (body.hasEffectiveAuthority && body.skillLocator)
            {
                foreach (GenericSkill skill in body.skillLocator.AllSkills)
                {
                    // Only skills below their max stock are refilled, and their recharge timer
                    // restarts.
                    if (skill && skill.stock < skill.maxStock)
                    {
                        skill.stock = skill.maxStock;
                        skill.rechargeStopwatch = 0f;
                    }
                }
            }

            if (NetworkServer.active && body.inventory && body.equipmentSlot)
            {
                float cooldown = body.equipmentSlot.cooldownTimer;
                // Deducting one second more than remains clears the timer. Cooldowns of 0.05 or
                // less, and infinite ones, are left alone.
                if (cooldown > 0.05f && !float.IsInfinity(cooldown))
                {
                    body.inventory.DeductActiveEquipmentCooldown(cooldown + 1f);
                }
            }
        }

        // ---- flight ----
        // Flight adds a flight granter and an anti-gravity granter to the motor;
        // noclip also turns off its collisions.

        private void UpdateFlight(CharacterBody body)
        {
            // Flight is applied only where this client has authority over the body's motion.
            CharacterMotor motor = body && body.hasEffectiveAuthority ? body.characterMotor : null;
            bool want = (Fly || Noclip) && motor;

            // ReferenceEquals still sees a stored motor after Unity has destroyed it, where
            // Unity's null check would not. A destroyed or replaced motor therefore still goes
            // through RemoveFlight, and the state is reset.
            bool have = !ReferenceEquals(flyMotor, null);
            if (have && (!want || flyMotor != motor))
            {
                RemoveFlight();
                have = false;
            }
            if (want && !have)
            {
                ApplyFlight(body, motor);
            }
            if (flyMotor)
            {
                SetNoclip(Noclip);
            }
        }

        private void ApplyFlight(CharacterBody body, CharacterMotor motor)
        {
            var flight = motor.flightParameters;
            // Granter counts are counters, not flags, so each ApplyFlight must be matched by
            // exactly one decrement in RemoveFlight. Each parameter set is read, changed and
            // written back whole.
            flight.channeledFlightGranterCount++;
            motor.flightParameters = flight;

            var gravity = motor.gravityParameters;
            gravity.environmentalAntiGravityGranterCount++;
            motor.gravityParameters = gravity;

            savedAirControl = motor.airControl;
            motor.airControl = 1f;

            flyBody = body;
            flyMotor = motor;
            noclipApplied = false;
        }

        private void RemoveFlight()
        {
            if (flyMotor)
            {
                // Collisions are restored while flyMotor is still set, since SetNoclip needs it.
                SetNoclip(false);
                var flight = flyMotor.flightParameters;
                flight.channeledFlightGranterCount--;
                flyMotor.flightParameters = flight;

                var gravity = flyMotor.gravityParameters;
                gravity.environmentalAntiGravityGranterCount--;
                flyMotor.gravityParameters = gravity;

                flyMotor.airControl = savedAirControl;
                // Jump count, which FixedUpdate held at the maximum during flight, goes back to 0.
                flyMotor.jumpCount = 0;
            }
            ResetFlightState();
        }

        private void ResetFlightState()
        {
            flyBody = null;
            flyMotor = null;
            noclipApplied = false;
        }

        private void SetNoclip(bool enabled)
        {
            if (noclipApplied == enabled || !flyMotor)
            {
                return;
            }
            // Turns capsule collisions, collision solving and ground solving off together for
            // noclip, and all three back on when disabled.
            var motor = flyMotor.Motor;
            motor.SetCapsuleCollisionsActivation(!enabled);
            motor.SetMovementCollisionsSolvingActivation(!enabled);
            motor.SetGroundSolvingActivation(!enabled);
            noclipApplied = enabled;
        }
    }
}
