/*
 * Shared guards, world queries and text utilities for the other classes. CheckMaster and CheckBody
 * each run CheckServer first, then resolve the local player through the LocalUser, LocalMaster and
 * LocalBody properties. On failure they report through Notifier and return false, leaving the out
 * value null. The world helpers pick a ground point at the crosshair and a rotation facing the
 * player. The text helpers turn game tokens, rich-text and code names into display strings.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NotCreative
{
    internal static class Helpers
    {
        /// <summary>
        /// Matches any angle-bracket tag, such as rich-text markup; the text between the brackets
        /// cannot contain '&gt;'.
        /// </summary>
        private static readonly Regex TagRegex = new Regex("<[^>]*>", RegexOptions.Compiled);

        /// <summary>
        /// Re-evaluated on every access, so these always follow the current first local user,
        /// master and body, and give null when any link is missing.
        /// </summary>
        public static LocalUser LocalUser => LocalUserManager.GetFirstLocalUser();
        public static CharacterMaster LocalMaster => LocalUser?.cachedMaster;
        public static CharacterBody LocalBody => LocalMaster ? LocalMaster.GetBody() : null;

        // ---- guards ----

        public static bool CheckServer()
        {
            if (!Run.instance)
            {
                Notifier.Error("Start a run first.");
                return false;
            }
            if (!NetworkServer.active)
            {
                Notifier.Error("Only the host (or single-player) can do this.");
                return false;
            }
            return true;
        }

        public static bool CheckMaster(out CharacterMaster master)
        {
            master = null;
            if (!CheckServer())
            {
                return false;
            }
            master = LocalMaster;
            // A master without an inventory also fails, since callers use master.inventory
            // directly.
            if (!master || !master.inventory)
            {
                Notifier.Error("You don't have a character in this run.");
                return false;
            }
            return true;
        }

        public static bool CheckBody(out CharacterBody body)
        {
            body = null;
            if (!CheckServer())
            {
                return false;
            }
            body = LocalBody;
            if (!body)
            {
                Notifier.Error("You need to be alive for this.");
                return false;
            }
            return true;
        }

        // ---- world ----

        /// Point under your crosshair, or 20 units ahead if you aim at the sky.
        public static Vector3 GetSpawnPoint(CharacterBody body)
        {
            // Without an input bank, the ray starts at the body's core and points along its
            // facing.
            Ray ray = body.inputBank ? body.inputBank.GetAimRay() : new Ray(body.corePosition, body.transform.forward);
            // A hit within 1000 units is pushed 0.5 units out along the surface normal, so aiming
            // at a wall places the point in front of it. A miss uses the point 20 units along the
            // ray.
            Vector3 point = Physics.Raycast(ray, out RaycastHit hit, 1000f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                ? hit.point + hit.normal * 0.5f
                : ray.GetPoint(20f);

            // Snap to the ground so things spawn on it, not in it.
            if (Physics.Raycast(point + Vector3.up, Vector3.down, out RaycastHit ground, 500f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                point = ground.point;
            }
            // If the downward cast, made from one unit above the point, finds no ground within 500
            // units, the point is returned unsnapped.
            return point;
        }

        public static Quaternion FacePlayer(Vector3 from, CharacterBody body)
        {
            Vector3 dir = body.footPosition - from;
            dir.y = 0f;
            // The direction to the player's feet is flattened. Within 0.1 units horizontally
            // (squared length 0.01), there is no usable direction, so identity is returned.
            return dir.sqrMagnitude > 0.01f ? Quaternion.LookRotation(dir) : Quaternion.identity;
        }

        // ---- text ----

        /// The game's name for a token, or `fallback` if it has none.
        public static string Lang(string token, string fallback)
        {
            if (string.IsNullOrEmpty(token))
            {
                return fallback;
            }
            string text = Language.GetString(token);
            // A translation that is empty or equal to the token itself counts as missing, so the
            // fallback is used.
            return string.IsNullOrEmpty(text) || text == token ? fallback : text;
        }

        public static Rect SpriteUv(Sprite sprite)
        {
            Texture texture = sprite.texture;
            try
            {
                // Divides the sprite's pixel rectangle by the texture size: a 32×32 rect at (64,
                // 0) in a 128×128 texture gives (0.5, 0, 0.25, 0.25). If this throws, the whole
                // texture (0, 0, 1, 1) is used.
                Rect r = sprite.textureRect;
                return new Rect(r.x / texture.width, r.y / texture.height, r.width / texture.width, r.height / texture.height);
            }
            catch (Exception)
            {
                return new Rect(0f, 0f, 1f, 1f);
            }
        }

        /// <summary>
        /// Null and empty input are returned unchanged.
        /// </summary>
        public static string StripTags(string text) => string.IsNullOrEmpty(text) ? text : TagRegex.Replace(text, "");

        /// Turns "XiConstruct" into "Xi Construct" and puts a space before digits that follow a letter.
        public static string Humanize(string name)
        {
            var sb = new StringBuilder(name.Length + 8);
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (i > 0)
                {
                    char prev = name[i - 1];
                    // Only a lower-to-upper or letter-to-digit change adds a space. Runs of
                    // capitals stay together, and "Lemurian2" becomes "Lemurian 2".
                    bool camel = char.IsUpper(c) && char.IsLower(prev);
                    bool numberSplit = char.IsDigit(c) && char.IsLetter(prev);
                    if (camel || numberSplit)
                    {
                        sb.Append(' ');
                    }
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
