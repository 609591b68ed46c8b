/*
 * Tests the _3DSoundFor2DGames script by playing the engine's part through reflection. Sound
 * builds the component on a new GameObject, sets private fields and then invokes Start. Frame runs
 * one Update and then one OnAudioFilterRead on a zeroed 1024-frame stereo buffer, and Heard runs
 * one such frame for a fresh default tone with the given sources. Most assertions compare whole
 * buffers or per-channel RMS, so they rely on the mix coming out identical for identical inputs.
 * The last test calls OnAudioFilterRead on a second thread while the test thread adds, destroys
 * and updates sources.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using DranoVia;
using UnityEngine;
using Xunit;

namespace DranoVia.Tests
{
    /// <summary>
    /// Drives the script as the engine does: Inspector fields and engine messages by reflection.
    /// </summary>
    public class SoundTests
    {
        /// <summary>
        /// NonPublic is included because the Inspector fields and the engine messages such as Start
        /// and Update are private.
        /// </summary>
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// A 440 Hz tone of the given length in frames.
        /// </summary>
        private static AudioClip Tone(int channels = 2, int frequency = 44100, int frames = 22050)
        {
            var data = new float[frames * channels];
            for (int i = 0; i < data.Length; i++)
            {
                // i / channels is the frame index, so every channel of a frame gets the same
                // sample; with 2 channels, indices 0 and 1 both hold sin(0) = 0. The default 22050
                // frames at 44100 Hz last half a second.
                data[i] = (float)Math.Sin(2 * Math.PI * 440 * (i / channels) / frequency);
            }
            AudioClip clip = AudioClip.Create("tone", frames, channels, frequency, false);
            clip.SetData(data, 0);
            return clip;
        }

        /// <summary>
        /// A started script holding the clip, its fields set first as the Inspector does.
        /// </summary>
        private static _3DSoundFor2DGames Sound(AudioClip clip, params (string Name, object Value)[] fields)
        {
            var sound = new GameObject().AddComponent<_3DSoundFor2DGames>();
            sound.audioClip = clip;
            foreach (var (name, value) in fields)
            {
                Set(sound, name, value);
            }
            // Start comes after the fields are set, so values such as loop or positionQuality are
            // already in place when Start reads them.
            Call(sound, "Start");
            return sound;
        }

        private static void Set(_3DSoundFor2DGames sound, string field, object value)
        {
            typeof(_3DSoundFor2DGames).GetField(field, Instance).SetValue(sound, value);
        }

        private static bool InvalidClip(_3DSoundFor2DGames sound)
        {
            return (bool)typeof(_3DSoundFor2DGames).GetField("invalidClip", Instance).GetValue(sound);
        }

        private static void Call(_3DSoundFor2DGames sound, string message, params object[] args)
        {
            typeof(_3DSoundFor2DGames).GetMethod(message, Instance).Invoke(sound, args);
        }

        private static GameObject Source(float x, float y)
        {
            var go = new GameObject();
            go.transform.position = new Vector3(x, y, 0);
            return go;
        }

        /// <summary>
        /// One engine frame: Update, then OnAudioFilterRead on a cleared stereo buffer of 1024 frames.
        /// </summary>
        private static float[] Frame(_3DSoundFor2DGames sound)
        {
            // 2048 floats are 1024 interleaved stereo frames. A new zeroed array each frame means
            // anything non-zero was written by the script. Update runs first so that Play3D calls,
            // field changes and destroyed objects are taken in before mixing.
            var data = new float[2048];
            Call(sound, "Update");
            Call(sound, "OnAudioFilterRead", data, 2);
            return data;
        }

        private static float[] Heard(params GameObject[] sources)
        {
            var sound = Sound(Tone());
            foreach (GameObject go in sources)
            {
                sound.Play3D(go);
            }
            return Frame(sound);
        }

        private static double Rms(float[] data, int channel)
        {
            // Averages the squares over data.Length / 2 frames, reading one side of the
            // interleaved pairs; the tests treat channel 0 as left and 1 as right.
            return Math.Sqrt(Enumerable.Range(0, data.Length / 2).Average(i => data[2 * i + channel] * data[2 * i + channel]));
        }

        private static void AssertSilent(float[] data)
        {
            Assert.DoesNotContain(data, v => v != 0);
        }

        [Fact]
        public void StartPlaysASilentSourceForAStereo44100HzClip()
        {
            var sound = Sound(Tone());
            var source = sound.GetComponent("AudioSource") as AudioSource;
            Assert.True(source.isPlaying);
            // With the source at volume 0, its own output adds nothing, so only what the script
            // writes in OnAudioFilterRead is heard.
            Assert.Equal(0f, source.volume);
            Assert.False(InvalidClip(sound));
        }

        [Theory]
        [InlineData(1, 44100)]
        [InlineData(2, 22050)]
        public void StartRejectsOtherClipsAndStaysSilent(int channels, int frequency)
        {
            // Each case differs from the accepted stereo 44100 Hz format in just one property.
            var sound = Sound(Tone(channels, frequency));
            sound.Play3D(Source(0, 0));
            Assert.True(InvalidClip(sound));
            AssertSilent(Frame(sound));
        }

        [Fact]
        public void Play3DPansByHorizontalPosition()
        {
            float[] right = Heard(Source(4, 0));
            float[] left = Heard(Source(-4, 0));
            // A factor of 2 leaves room for some sound on the far side while still requiring clear
            // panning.
            Assert.True(Rms(right, 1) > 2 * Rms(right, 0));
            Assert.True(Rms(left, 0) > 2 * Rms(left, 1));
        }

        [Fact]
        public void Play3DOnTheSameGameObjectMovesItsSource()
        {
            GameObject go = Source(4, 0);
            var sound = Sound(Tone());
            sound.Play3D(go);
            go.transform.position = new Vector3(-4, 0, 0);
            sound.Play3D(go);
            // Exact equality with a fresh script holding one source at -4 shows that the second
            // Play3D replaced the source instead of adding another.
            Assert.Equal(Heard(Source(-4, 0)), Frame(sound));
        }

        [Fact]
        public void Play3DVolumeScalesTheSource()
        {
            var sound = Sound(Tone());
            sound.Play3D(Source(1, 1), 0.5f);
            float[] half = Frame(sound);
            float[] full = Heard(Source(1, 1));
            // The 1e-6 tolerance absorbs float rounding when halving.
            Assert.Equal(full.Select(v => v / 2).ToArray(), half, (a, b) => Math.Abs(a - b) < 1e-6);
        }

        [Fact]
        public void ScreenCoordinatesGoThroughTheMainCamera()
        {
            float[] HeardOnScreen()
            {
                var sound = Sound(Tone(), ("screenCoordinates", 1));
                sound.Play3D(Source(4, 0));
                return Frame(sound);
            }

            // The Camera constructor sets Camera.main, so this camera is the one the script uses.
            // Each pixel is 1080 / (2 × 5) = 108 per unit: x = 4 maps to 4 × 108 + 960 = 1392,
            // right of centre. After the move to x = 8, it maps to (4 − 8) × 108 + 960 = 528, left
            // of centre.
            Camera camera = new GameObject().AddComponent<Camera>();
            float[] right = HeardOnScreen();
            camera.transform.position = new Vector3(8, 0, 0);
            float[] left = HeardOnScreen();
            Assert.True(Rms(right, 1) > 2 * Rms(right, 0));
            Assert.True(Rms(left, 0) > 2 * Rms(left, 1));
        }

        [Fact]
        public void OnAudioFilterReadMixesSourcesByAdding()
        {
            float[] a = Heard(Source(4, 0));
            float[] b = Heard(Source(-2, 3));
            float[] both = Heard(Source(4, 0), Source(-2, 3));
            // Equal within 1e-6 to the sum of each source heard alone means the sources are mixed
            // by plain addition.
            Assert.Equal(a.Zip(b, (x, y) => x + y).ToArray(), both, (x, y) => Math.Abs(x - y) < 1e-6);
        }

        [Theory]
        [InlineData(2.5f, -2.5f)]
        [InlineData(-2.5f, -5f)]
        public void EchoDelayDependsOnHeight(float y1, float y2)
        {
            // Both sources sit at x = 0, so any difference in output can come only from the
            // height.
            Assert.NotEqual(Heard(Source(0, y1)), Heard(Source(0, y2)));
        }

        [Fact]
        public void EchoAtTheClipEndStaysInsideTheClipAtQualityFive()
        {
            // 4410 frames last 0.1 s. Six buffers cover 6144 frames, past the clip's end, and
            // every one of them must still hold sound.
            var sound = Sound(Tone(frames: 4410), ("positionQuality", 5));
            sound.Play3D(Source(0, 4.92f));
            for (int i = 0; i < 6; i++)
            {
                Assert.Contains(Frame(sound), v => v != 0);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LoopDecidesWhetherTheClipGoesOnAfterItsEnd(bool loop)
        {
            GameObject go = Source(0, 0);
            // Five buffers cover 5120 frames, all of the 4410-frame clip. The sixth starts past
            // its end and is expected to be silent unless loop is on. A second Play3D on the same
            // object must bring the sound back.
            var sound = Sound(Tone(frames: 4410), ("loop", loop));
            sound.Play3D(go);
            for (int i = 0; i < 5; i++)
            {
                Assert.Contains(Frame(sound), v => v != 0);
            }
            float[] after = Frame(sound);
            Assert.Equal(loop, after.Any(v => v != 0));
            sound.Play3D(go);
            Assert.Contains(Frame(sound), v => v != 0);
        }

        [Fact]
        public void UpdateMutesTheMix()
        {
            var sound = Sound(Tone(), ("mute", true));
            sound.Play3D(Source(0, 0));
            AssertSilent(Frame(sound));
            // Frame calls Update, which is where the mute change is expected to be picked up.
            Set(sound, "mute", false);
            Assert.Contains(Frame(sound), v => v != 0);
        }

        [Fact]
        public void UpdateDropsDestroyedGameObjects()
        {
            GameObject go = Source(0, 0);
            var sound = Sound(Tone());
            sound.Play3D(go);
            // A destroyed object compares equal to null, which is what lets Update detect it and
            // drop its source.
            UnityEngine.Object.Destroy(go);
            AssertSilent(Frame(sound));
        }

        [Fact]
        public void SourcesComeAndGoWhileTheAudioThreadMixes()
        {
            var sound = Sound(Tone());
            Exception thrown = null;
            bool done = false;
            var audio = new Thread(() =>
            {
                try
                {
                    // Volatile.Read makes sure the loop sees done once the test thread writes it.
                    while (!Volatile.Read(ref done))
                    {
                        Call(sound, "OnAudioFilterRead", new float[2048], 2);
                        Thread.Sleep(1);
                    }
                }
                catch (Exception e)
                {
                    // An exception on this thread would not fail the test by itself, so it is kept
                    // and asserted after Join.
                    thrown = e;
                }
            });
            audio.Start();
            // Stops early once the audio thread has thrown; otherwise it runs 20000 rounds of 20
            // sources each.
            for (int i = 0; i < 20000 && Volatile.Read(ref thrown) == null; i++)
            {
                for (int k = 0; k < 20; k++)
                {
                    // k % 8 − 4 spreads x from −4 to 3.
                    GameObject go = Source(k % 8 - 4, 0);
                    sound.Play3D(go);
                    // Each source is destroyed straight away, so the next Update removes it while
                    // the audio thread may be mixing.
                    UnityEngine.Object.Destroy(go);
                }
                Call(sound, "Update");
            }
            Volatile.Write(ref done, true);
            audio.Join();
            Assert.Null(thrown);
        }
    }
}
