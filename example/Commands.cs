// The host's commands: each does what the player or the game would, or prints what is asked for.
using System;
using System.Collections.Generic;
using System.Linq;
using Keystone;
using KSP.UI;
using UnityEngine;

namespace Host
{
    sealed partial class Game
    {
        // Does one command; false to end.
        public bool Do(string line)
        {
            // Splitting with a null separator array breaks on any whitespace, and
            // RemoveEmptyEntries drops the gaps, so "  hold  W 3 " gives the words hold, W and 3.
            var words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines whose first word starts with # do nothing and keep the session
            // running.
            if (words.Length == 0 || words[0].StartsWith("#")) return true;
            string rest(int from) => string.Join(" ", words.Skip(from));
            // Parses with Plain as the format provider, so every numeric argument is read the same
            // way whatever the machine's culture.
            float number(int at) => float.Parse(words[at], Plain);
            // True only when that word exists and is exactly "on", so a missing word, "off" or
            // "ON" all count as off.
            bool on(int at) => words.Length > at && words[at] == "on";
            // A missing word throws IndexOutOfRangeException, a bad number or bool throws
            // FormatException, and an unknown key name throws ArgumentException from Enum.Parse;
            // the filter below turns these into one message and carries on. An OverflowException,
            // such as int.Parse throws on a count too large for an int, is not among them and
            // leaves Do.
            try
            {
                switch (words[0])
                {
                    // The only command that returns false, so it is the only way to end the
                    // session.
                    case "quit": return false;
                    case "frames": Step(int.Parse(words[1], Plain)); break;
                    // "alt" may stand anywhere after the key name, since the whole word array is
                    // searched for it.
                    case "key": Press(words[1], 1, words.Contains("alt")); break;
                    case "hold": Press(words[1], int.Parse(words[2], Plain), words.Contains("alt")); break;
                    case "click": Click(words); break;
                    // Turns the wheel at the point of the last click, which stays set across
                    // commands, or at PageMiddle when nothing has been clicked yet.
                    case "wheel": Loop.Wheel(clicked ?? PageMiddle, number(1)); break;
                    case "set": Set(words[1], rest(2)); break;
                    case "screen": Screen(); break;
                    case "camera": CameraSaid(); break;
                    case "drawn": Drawn(); break;
                    case "flight": Flight(); break;
                    // Only the exact word "hide" fires onHideUI; any other second word fires
                    // onShowUI.
                    case "ui": (words[1] == "hide" ? GameEvents.onHideUI : GameEvents.onShowUI).Fire(); break;
                    case "map": MapView.MapIsEnabled = on(1); break;
                    case "pause": FlightDriver.Pause = on(1); break;
                    case "inside": Inside(on(1)); break;
                    // "picture ramp" passes 0 and true; any other word is read as a number with
                    // false, so "picture 0.5" passes 0.5 and false.
                    case "picture": Picture(words[1] == "ramp" ? 0 : number(1), words[1] == "ramp"); break;
                    case "ship": Ship(words); break;
                    case "engine": engine.GetComponent<ModuleEngines>().finalThrust = number(1); break;
                    case "lamp": lamp.GetComponent<ModuleLight>().lights[0].enabled = on(1); break;
                    case "lose": Lose(rest(1)); break;
                    case "block": Block(on(1)); break;
                    // Takes a fraction of the capacity, not an amount: "charge 0.25" with a
                    // chargeCapacity of 200 sets 50.
                    case "charge": ship.charge = number(1) * ship.chargeCapacity; break;
                    case "target": Target(rest(1)); break;
                    // Clamped before SetFoV; if fovMin were 5 and fovMax 60, "zoom 90" would set
                    // 60.
                    case "zoom": flight.SetFoV(Mathf.Clamp(number(1), flight.fovMin, flight.fovMax)); break;
                    case "capture": Time.captureFramerate = int.Parse(words[1], Plain); break;
                    default: output.WriteLine("no such command: " + words[0]); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                output.WriteLine("cannot read: " + line);
            }
            // Every path except quit returns true, including unreadable lines and unknown
            // commands.
            return true;
        }

        // A key pressed with the first frame and held for so many, with Left Alt when asked.
        void Press(string name, int count, bool alt)
        {
            // The name must match a KeyCode member exactly, so "W" works and "w" throws
            // ArgumentException, which Do reports.
            var key = (KeyCode)Enum.Parse(typeof(KeyCode), name);
            // A count of zero or less runs no frame, and the key is never pressed.
            for (int i = 0; i < count; i++)
            {
                // The key sits in Held on every frame but goes into Down only on the first, so
                // "hold Space 3" gives one press followed by two more held frames.
                Loop.Held.Add(key);
                if (alt) Loop.Held.Add(KeyCode.LeftAlt);
                if (i == 0) Loop.Down.Add(key);
                Step(1);
            }
            // Empties Held after the last frame, which releases this key, Left Alt and anything
            // else still held before the next frame is stepped.
            Loop.Held.Clear();
        }

        // Where the mouse was last clicked; the wheel turns there, else over the middle of Keystone's page (430 wide, 10
        // from the screen's right).
        Vector2? clicked;
        /// <summary>
        /// 225 is the 10-pixel margin plus half of the 430-wide page; on a 1920×1080 screen this
        /// gives (1695, 540).
        /// </summary>
        static Vector2 PageMiddle => new Vector2(UnityEngine.Screen.width - 225, UnityEngine.Screen.height / 2f);

        // A left click at a point, or on the middle of the text last drawn on the screen, on the next frame.
        void Click(string[] words)
        {
            // Exactly two words after "click" that both parse as numbers give a point; anything
            // else, such as "click 10 Apply", is treated as text to find.
            if (words.Length == 3 && float.TryParse(words[1], out float x) && float.TryParse(words[2], out float y))
                clicked = new Vector2(x, y);
            else
            {
                string text = string.Join(" ", words.Skip(1));
                var screen = new Rect(0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height);
                // Uses the last matching entry, i.e. the one drawn latest, and counts it only when
                // its centre lies within the screen rectangle.
                var found = Loop.Shown.LastOrDefault(d => d.Text != null && d.Text.Contains(text) && screen.Contains(d.Where.center));
                // When nothing matches, clicked keeps its old point and no click happens.
                if (found == null) { output.WriteLine("nothing on the screen says " + text); return; }
                // Stored so that a later wheel command turns at this same point.
                clicked = found.Where.center;
            }
            Loop.Click(clicked.Value);
        }

        // A setting of the Cinema Camera page, as its control would set it: a choice by its index or its option.
        void Set(string key, string value)
        {
            // When the page is not registered, or it has no setting with this key, setting is null
            // and falls through to the default case.
            var setting = Kit.Find("Cinema Camera")?.Settings.FirstOrDefault(s => s.Key == key);
            switch (setting)
            {
                // bool.Parse accepts only true or false in any letter case; any other word throws
                // FormatException, which Do reports.
                case Toggle t: t.Value = bool.Parse(value); break;
                case Slider s: s.Value = float.Parse(value, Plain); break;
                // An in-range index is tried before an option name, so with options Off, Soft and
                // Hard, "1" selects Soft, "Hard" selects 2, and "5" matches neither and is
                // reported by the case below.
                case Choice c when int.TryParse(value, out int i) && i >= 0 && i < c.Options.Length: c.Value = i; break;
                case Choice c when c.Options.Contains(value): c.Value = Array.IndexOf(c.Options, value); break;
                case Choice _: output.WriteLine("no option " + value + " for " + key); break;
                default: output.WriteLine("no setting " + key); break;
            }
        }

        // The cockpit view: going in, the game keeps the flight camera's angle; coming out, it puts that angle back.
        void Inside(bool going)
        {
            // The saved angle is written only when actually entering the cockpit, so a second
            // "inside on" keeps the first saved value instead of overwriting it with the cockpit's
            // angle.
            var manager = CameraManager.Instance;
            bool inside = manager.currentCameraMode == CameraManager.CameraMode.IVA;
            if (going && !inside) manager.existingFlightFoV = flight.FieldOfView;
            // Restored before the mode switches back, and only when the camera really was inside.
            if (!going && inside) flight.SetFoV(manager.existingFlightFoV);
            manager.currentCameraMode = going ? CameraManager.CameraMode.IVA : CameraManager.CameraMode.Flight;
            // Follows the requested direction even when the mode did not change.
            cockpit.enabled = going;
        }

        // The game's target: a craft or a world by its name, or none.
        void Target(string name)
        {
            // Looks among loaded craft first, taking the first with that exact name, then home,
            // then sun, so a craft named like a world takes precedence; the cast gives both sides
            // of ?? the same type.
            var target = name == "none" ? null : (ITargetable)FlightGlobals.VesselsLoaded.FirstOrDefault(v => v.vesselName == name)
                ?? (name == home.bodyName ? home : name == sun.bodyName ? sun : null);
            // "none" yields a null target and clears the game's target; any other name that
            // matches nothing leaves the target as it was.
            if (target == null && name != "none") output.WriteLine("no craft or world named " + name);
            else FlightGlobals.fetch.VesselTarget = target;
        }

        /// <summary>
        /// Any second word other than velocity or orbit does nothing, with no message.
        /// </summary>
        void Ship(string[] words)
        {
            if (words[1] == "velocity")
            {
                ship.srf_velocity = new Vector3d(double.Parse(words[2], Plain), double.Parse(words[3], Plain), double.Parse(words[4], Plain));
                // Only a ship counted as landed, splashed or prelaunch that now has a speed above
                // zero becomes FLYING; a zero velocity leaves the situation as it was.
                if (ship.LandedOrSplashed && ship.srfSpeed > 0) ship.situation = Vessel.Situations.FLYING;
            }
            else if (words[1] == "orbit")
            {
                // 100 km up, going east at the speed of a round orbit.
                Vector3d up = (ship.CoMD - home.position).normalized;
                // Moves the ship 100 km along the line from home's centre through the ship's
                // centre of mass.
                ship.transform.position += (Vector3)(up * 100000);
                // Circular-orbit speed is sqrt(gravParameter / r); with gravParameter 3.5316e12
                // and a Radius of 600000, r is 700005 and the speed is about 2246 m/s, directed
                // perpendicular to both up and the z axis.
                ship.srf_velocity = Vector3d.Cross(up, new Vector3d(0, 0, 1)).normalized * Math.Sqrt(home.gravParameter / (home.Radius + 100005));
                ship.situation = Vessel.Situations.ORBITING;
            }
        }

        // The ship loses a part: it dies and is gone.
        void Lose(string title)
        {
            // Matches the part's title exactly, skips null entries, and takes only the first match
            // when several share a title.
            var part = ship.parts.FirstOrDefault(p => p != null && p.partInfo.title == title);
            if (part == null) { output.WriteLine("the ship has no " + title); return; }
            // The part is marked DEAD and removed from the list before its object is destroyed, so
            // anything still holding a reference to it sees the dead state.
            part.State = PartStates.DEAD;
            ship.parts.Remove(part);
            UnityEngine.Object.Destroy(part.gameObject);
        }

        // A wall, a collider, put halfway between the flight camera and the ship's lamp, or taken away.
        void Block(bool up)
        {
            // Any earlier wall is removed first, so at most one exists; "block off" stops after
            // this removal.
            UnityEngine.Object.Destroy(GameObject.Find("wall"));
            if (!up) return;
            var wall = new GameObject("wall");
            // Placed at the midpoint of the camera and the lamp, as a 6 m cube.
            wall.transform.position = (flight.transform.position + lamp.transform.position) * 0.5f;
            wall.AddComponent<BoxCollider>().size = new Vector3(6, 6, 6);
        }

        /// <summary>
        /// Prints the three components with Plain, two decimals by default, so (1.5, 0, -2) gives
        /// "(1.50, 0.00, -2.00)".
        /// </summary>
        static string V(Vector3 v, string format = "F2")
            => "(" + v.x.ToString(format, Plain) + ", " + v.y.ToString(format, Plain) + ", " + v.z.ToString(format, Plain) + ")";
        static string F(float v, string format = "F2") => v.ToString(format, Plain);

        // The last Repaint: each text and button with its place and colour, images, and the filled boxes by colour.
        void Screen()
        {
            output.WriteLine("the game's interface: " + (UIMasterController.Instance.mainCanvas.enabled ? "shown" : "hidden"));
            var boxes = new List<Drawn>();
            // Each entry goes to the first branch that fits: button, text, texture of at most 1×1
            // (gathered as a box), then any larger texture; an entry with none of these is not
            // printed.
            foreach (var d in Loop.Shown)
            {
                string at = " at " + d.Where + " colour " + d.Colour;
                if (d.Button) output.WriteLine("button \"" + d.Text + "\"" + at + (d.Greyed ? " (greyed)" : ""));
                else if (d.Text != null) output.WriteLine("text \"" + d.Text + "\"" + at + " size " + d.Size);
                else if (d.Texture != null && d.Texture.width <= 1 && d.Texture.height <= 1) boxes.Add(d);
                else if (d.Texture != null) output.WriteLine("image \"" + d.Texture.name + "\" " + d.Texture.width + "x" + d.Texture.height + at);
            }
            // Boxes are grouped by their colour's text, so colours that print alike share one
            // line, such as "boxes … : 3: [..] [..] [..]" for three boxes of the same colour.
            foreach (var g in boxes.GroupBy(b => b.Colour.ToString()))
                output.WriteLine("boxes " + g.Key + ": " + g.Count() + ": " + string.Join(" ", g.Select(b => "[" + b.Where + "]")));
        }

        // The flight camera, and what the lens and the film were last given.
        void CameraSaid()
        {
            var t = flight.transform;
            // The offset is measured from the ship's centre of mass, and its magnitude is printed
            // as the distance.
            Vector3 off = t.position - ship.CoM;
            output.WriteLine("camera at " + V(t.position) + ", " + V(off) + " from the ship, " + F(off.magnitude, "F1") + " m off; looking "
                + V(t.forward, "F3") + "; angle of view " + F(flight.FieldOfView) + "° (least " + F(flight.fovMin) + "°); heading "
                + F(flight.camHdg * Mathf.Rad2Deg, "F1") + "°; the game's own update " + (flight.updateActive ? "on" : "off"));
            // Null means nothing has been given to the lens yet; otherwise every lens field is
            // read from the nullable's Value.
            var look = Keystone.Lens.Own.Given;
            output.WriteLine(look == null ? "lens: nothing given" : "lens: on \"" + Keystone.Lens.Own.Camera.name + "\": focal " + F(look.Value.focal)
                + " mm, sensor " + F(look.Value.sensorHigh) + " mm high, f/" + F(look.Value.stop) + ", focus " + F(look.Value.focus)
                + " m, blur " + look.Value.blur + ", open " + F(look.Value.open, "F3") + ", grain " + F(look.Value.grain, "F3")
                + ", darker " + F(look.Value.grainDark, "F3") + ", corners " + F(look.Value.corners, "F3") + ", fringe "
                + F(look.Value.fringe, "F3") + ", bend " + F(look.Value.bend, "F3"));
            var grade = Film.Best.Asked;
            output.WriteLine(grade == null ? "film: nothing asked" : "film: asked by " + Film.Best.Who + ": exposure "
                + F(grade.Value.exposure) + " stops" + (grade.Value.byHand ? ", by hand" : ""));
            // Each input lock prints as its key followed by its value in brackets.
            output.WriteLine("locks: " + (InputLockManager.lockStack.Count == 0 ? "none"
                : string.Join("; ", InputLockManager.lockStack.Select(p => p.Key + " (" + p.Value + ")"))));
        }

        // What the engine was handed to draw: each camera's command buffers, their materials, and meshes drawn.
        void Drawn()
        {
            output.WriteLine("drawn:");
            // Goes over every camera and each command buffer attached to it, listing each command
            // and, for commands that have a material, that material's vectors and textures.
            foreach (var camera in UnityEngine.Object.FindObjectsOfType<Camera>())
                foreach (var pair in camera.CommandBuffers)
                {
                    output.WriteLine("\"" + camera.name + "\" " + pair.Key + ": \"" + pair.Value.name + "\"");
                    foreach (var c in pair.Value.Commands)
                    {
                        output.WriteLine("  " + c.Said);
                        if (c.Material == null) continue;
                        foreach (var v in c.Material.Vectors) output.WriteLine("    " + v.Key + " " + v.Value);
                        foreach (var x in c.Material.Textures)
                            output.WriteLine("    " + x.Key + " \"" + x.Value?.name + "\" " + x.Value?.width + "x" + x.Value?.height
                                + (x.Value is Texture3D cube ? "x" + cube.depth : ""));
                    }
                }
            // Lists the meshes of filters that have both a mesh and a MeshRenderer, then the
            // meshes in Loop.MeshesDrawn; Concat keeps duplicates, so a mesh found both ways
            // prints twice.
            var meshes = UnityEngine.Object.FindObjectsOfType<MeshFilter>().Where(f => f.sharedMesh != null && f.GetComponent<MeshRenderer>() != null)
                .Select(f => f.sharedMesh).Concat(Loop.MeshesDrawn.Select(p => p.Key));
            foreach (var mesh in meshes)
                output.WriteLine("mesh \"" + mesh.name + "\": " + mesh.vertices.Length + " vertices"
                    + (mesh.colors.Length > 0 ? ", colours " + string.Join(" ", mesh.colors.Where((c, i) => i % 4 == 0)) : ""));
        }
    }
}
