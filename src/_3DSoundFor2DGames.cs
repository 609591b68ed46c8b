using System;
using System.Collections.Generic;
using UnityEngine;

namespace DranoVia
{
    [Serializable]
    public class _3DSoundFor2DGames : MonoBehaviour {
    
        private int Height = 40;    // Screen height measured in game objects [y].
        private int Width = 40;     // Screen width measured in game objects [x].
        
        /// <summary>
        /// 0 when muted and 1 otherwise; it multiplies every effect's volume.
        /// </summary>
        private float overallVolumeMute = 1;
        
        [SerializeField] private float screenHeightFactor = 1f;     // The height scaling factor.
        [SerializeField] private float screenWidthFactor = 1f;      // The widht scaling factor.
        
        [SerializeField] private float worldHeight = 10f;               // Private world dimension.
        [SerializeField] private float worldWidth = 10f;               // Private world dimension.
        [SerializeField] private float verticalStrength = 0.7f;         // Vertical strength.
        [SerializeField] private float horizontalStrength = 1f;         // Horizontal strength.
        [SerializeField] private float overallVolume = 0.7f;            // Overall source volume. 
        [SerializeField] private bool loop = true;                      // If the sound loops.
        /// <summary>
        /// Number of times each frame is repeated; it scales the vertical table size and the memory
        /// used for the clip.
        /// </summary>
        [SerializeField] private int positionQuality = 2;
        [SerializeField] private int clipFrequency = 44100;             // Frequency of a clip.
        [SerializeField] private int heightSelected = 1;                // 1 = Y, 2 = Z dimensions.
    
        private class ClipList
        {

            // Game object position is: for x, y and z need to use GOPosition.x, GOPosition.y, GOPosition.z.
            public Vector3 GOPosition {
                get;
                set;
            }
            
            public int CursorPosition    {       // The position in array clip.
                get;
                set;
            }
            
            public GameObject EffectGO {
                get;
                set;
            }
            
            public float GOVolume {
                get;
                set;
            }
            
            public bool PlayOnce {
                get;
                set;
            }
            
            public bool EOF {
                get;
                set;
            }       // End of file.

            // Constructor sets the data up.
            public ClipList(Vector3 newPosition, int newCursor, GameObject newEffectGO, float newGOVolume, bool newPlayOnce, bool newEOF)
            {
               GOPosition = newPosition;
               CursorPosition = newCursor;
               EffectGO = newEffectGO;
               GOVolume = newGOVolume;
               PlayOnce = newPlayOnce;
               EOF = newEOF;
            }
            
        }
        
        [SerializeField] public AudioClip audioClip;

        private AudioSource audioSource;        // handler of our audioSource
        private float[] samples;                // Array storing the sound wave.
        private float[] samplesQuality;         // Array storing the sound wave compressed.
        private int clipChannels;               // Clip channels.
        
        // Come into play when coordinates are set for Screen.
        private float resolutionHeight;
        private float resolutionWidth;
        private float[] mDv; // Array holding the vertical delays.
        private float[] mDh;
        private Vector3 offsetCoordinates;
        private float invertHeightFloat;
        private float invertWidthFloat;
       
        [SerializeField] private float screenHeightOffset;
        [SerializeField] private float screenWidthOffset;
        [SerializeField] private float worldHeightOffset;
        [SerializeField] private float worldWidthOffset;
        
        /// <summary>
        /// 0 = X, 1 = Y, 2 = Z; any other value leaves the width at its previous value.
        /// </summary>
        [SerializeField] private int widthSelected;  
        /// <summary>
        /// 1 means positions are screen pixels from Camera.main; any other value means world units.
        /// </summary>
        [SerializeField] private int screenCoordinates;
        [SerializeField] private bool invertHeight;
        [SerializeField] private bool invertWidth;
        [SerializeField] private bool showData;
        [SerializeField] private bool audioSourceNull;
        [SerializeField] private bool invalidClip;
        [SerializeField] private bool mute;
        
        // List.
        private List<ClipList> list;
        private readonly object listLock = new object();    // Guards list between the main and audio threads.
        
        /// <summary>
        /// Starts the sound.
        /// </summary>
        private void Start()
        {
            soundStart();
        }
        
        void Update()
        {
            if (invertHeight == true)
            {
                invertHeightFloat = -1;
            }
            else
            {
                invertHeightFloat = 1;
            }
            
            if (invertWidth == true)
            {
                invertWidthFloat = -1;
            }
            else
            {
                invertWidthFloat = 1;
            }
            
            // Remove desotryed game objects from list.
            lock (listLock)
            {
                list.RemoveAll(x => x.EffectGO == null);
            }
            
            // Mute switch:
            if (mute == true)
            {
               overallVolumeMute = 0f;
            } 
            else
            {
               overallVolumeMute = 1f;
            }
        }
    
        /// <summary>
        /// Start ECHOLOCATION.
        /// </summary>
        public void soundStart()
        {
            list = new List<ClipList>();
            audioSourceNull = false;
            invalidClip = false;
            
            // A missing AudioSource is added here; the flag after it records the case where adding
            // also failed.
            audioSource = GetComponent("AudioSource") as AudioSource;
            if (audioSource == null)
            {
                // If there is no audio source component, create one.
                audioSource = gameObject.AddComponent<AudioSource>();  
            }
            
            if (audioSource == null)
            {
                audioSourceNull = true;
                return;
            }
            
            // turn off awake play
            audioSource.playOnAwake = false;
            audioSource.clip = audioClip;
            
            // Check if the clip has a valid frequency and 2 channels.
            if ((audioClip == null) || (audioSource.clip.frequency != 44100) || (audioSource.clip.channels != 2))
            {
                invalidClip = true;
                return;
            }
            
            // Init arrays.
            samples = new float[audioSource.clip.samples * audioSource.clip.channels];
            samplesQuality = new float[audioSource.clip.samples * audioSource.clip.channels * positionQuality];
            
            audioSource.clip.GetData(samples, 0);
            clipFrequency = audioSource.clip.frequency;
            clipChannels = audioSource.clip.channels;
            
            // Calculating delays.
            mDv = new float[Height * positionQuality];
            float tf, ourAngle;
            
            for (int i = 0; i < Height * positionQuality; i++)
            {
               // tf runs from -0.5 up to just under 0.5 across the table. With Height 40 and
               // quality 2, i=0 gives -80/160 = -0.5.
               tf = (float)(2 * i - Height * positionQuality) / (2 * Height * positionQuality);
               ourAngle = (float)(Math.PI / 4.0 - Math.Atan(tf));
               // The delay table peaks at 0.0048*freq*quality*cos(angle) minus 30. At 44100 Hz and
               // quality 2, a zero angle gives about 423 - 30 = 393 samples.
               mDv[i] = (float)(0.0048f * audioSource.clip.frequency * positionQuality * Math.Cos(ourAngle)) - 30;
            }
            
            mDh = new float[Width];
            for (int j = 0; j < Width; j++)
            {
               // tf spans -0.25 to just under 0.25, so mDh stays within about ±0.97 and its sign
               // gives the pan side.
               tf = (float)(2 * j - Width) / (4 * Width);
               mDh[j] = (float)(4.0 * Math.Sin(Math.Atan(tf)));
            }
            
            // Initialise Resolution settings
            if (screenCoordinates == 1)
            {
               // Screen mode spreads Screen pixels (scaled by the factor) over the grid; the
               // offset is a fraction of the screen size added to the screen centre.
               resolutionHeight = (Screen.height * screenHeightFactor) / (Height * positionQuality);
               resolutionWidth = (Screen.width * screenWidthFactor) / Width;
               offsetCoordinates =  new Vector3((screenWidthOffset * Screen.width + ((float)Screen.width / 2)), (screenHeightOffset * Screen.height + ((float)Screen.height / 2)), 0);
            }
            else
            {
               // World mode divides the world extent evenly over the grid cells; the offsets are
               // used as world units directly.
               resolutionHeight = (worldHeight / (Height * positionQuality));
               resolutionWidth = (worldWidth / Width);
               offsetCoordinates = new Vector3(worldWidthOffset, worldHeightOffset, 0);
            }
            
            
            
            // Sample quality...
            for (int i = 0; i < samplesQuality.Length; i += positionQuality * audioSource.clip.channels)
            {
                for (int k = 0; k < positionQuality * audioSource.clip.channels; k += audioSource.clip.channels)
                {
                    // i / positionQuality lands on a left sample of the source because i is a
                    // multiple of positionQuality*2.
                    samplesQuality[i + k] = samples[i / positionQuality];
                    samplesQuality[i + k + 1] = samples[(i / positionQuality) + 1];
                }
            }

            // Inverting booleans works when in the Update() function
            if (invertHeight == true)
            {
                invertHeightFloat = -1;
            }
            else
            {
                invertHeightFloat = 1;
            }
            
            if (invertWidth == true)
            {
                invertWidthFloat = -1;
            }
            else
            {
                invertWidthFloat = 1;
            }
            
            // The source plays at zero volume so OnAudioFilterRead keeps being called, while only
            // the manually mixed effects are heard.
            audioSource.volume = 0f;
            audioSource.Play();
        }
        
        /// <summary>
        /// Called by Unity for each audio buffer.
        /// </summary>
        /// <param name="data">Data.</param>
        /// <param name="channels">Channels.</param>
        void OnAudioFilterRead(float[] data, int channels)
        {
            float tempPosWidth = 0.0f;
            float tempPosHeight = 0.0f;
            
            // If no valid clip don't loop through this
            if (invalidClip == false)
            {
                // The list is walked backwards by index. The audio callback runs on another thread
                // than Update and Play3D, so the list is held locked while it is mixed.
                lock (listLock)
                for (int i = list.Count-1; i >= 0; i-- )  // Solution: http://answers.unity3d.com/questions/397816/no-6th-element-of-array.html
                {
                    bool playOnce;
                    bool eof;
                    int cursor;

                    switch (heightSelected)
                    {
                       case 0:
                            tempPosHeight = list[i].GOPosition.x;
                       break;
                       case 1:
                            tempPosHeight = list[i].GOPosition.y;
                       break;
                       case 2:
                            tempPosHeight = list[i].GOPosition.z;
                       break;
                                                
                           
                    }
                    
                    switch (widthSelected)
                    {
                       case 0:
                            tempPosWidth = list[i].GOPosition.x;
                       break;
                       case 1:
                            tempPosWidth = list[i].GOPosition.y;
                       break;
                       case 2:
                            tempPosWidth = list[i].GOPosition.z;
                       break;
                        
                    }
                    
                    // The values are copied into locals so they can be passed by ref, then written
                    // back to the entry.
                    playOnce = list[i].PlayOnce;
                    eof = list[i].EOF;
                    cursor = list[i].CursorPosition;

                    AddClipToBuffer(data, channels, samplesQuality, ref cursor, tempPosWidth, tempPosHeight, list[i].GOVolume, ref playOnce, ref eof);

                    list[i].PlayOnce = playOnce;
                    list[i].EOF = eof;
                    list[i].CursorPosition = cursor;
                }
            }
        }
    /// <summary>
    /// Play3D sound.
    /// </summary>
        public void Play3D(GameObject go)
        {
            Play3D(go, 1);
        }
    
    /// <summary>
    /// Play3D sound with volume.
    /// </summary>
        public void Play3D(GameObject go, float volume)
        {
            if ((invalidClip == false) && (go != null))
            {
                Vector3 newPosition;
                
                if (screenCoordinates == 1)
                {
                    newPosition = Camera.main.WorldToScreenPoint(go.transform.position);
                }
                else
                {
                    newPosition = go.transform.position;
                }
                
                int position;
            
                // A GameObject gets one entry only; calling again just moves it and, when not
                // looping, re-arms a single play.
                lock (listLock)
                if ((list.Exists(x => x.EffectGO == go) == false) && (go != null))
                {
                    // New entries start at cursor 0 with single-shot set, so they play at least
                    // once even when loop is off.
                    list.Add(new ClipList(newPosition, 0, go, volume, true, false));
                }
                else
                {
                    if (go != null)
                    {
                       position = list.FindIndex(x => x.EffectGO == go);
                       if (position > -1)
                       {
                            list[position].GOPosition = newPosition;
                            
                            // Only assign new play once if the player chose not to loop clips.
                            if (loop == false)
                            {
                                list[position].PlayOnce = true;
                            }
                       }
                    }
                }
            }
        }
    
        /// <summary>
        /// This algorithm takes in the data sample rate, its length and the sound wave to apply.
        /// </summary>
        /// <param name="data">Data.</param>
        /// <param name="channels">Channels.</param>
        /// <param name="clip">Clip.</param>
        /// <param name="cursor">Cursor.</param>
        /// <param name="posWidth">Position width.</param>
        /// <param name="posHeight">Position height.</param>
        /// <param name="volume">Volume.</param>
        /// <param name="singleShot">If set to <c>true</c> single shot.</param>
        /// <param name="eof">If set to <c>true</c> EOF.</param>
        private void AddClipToBuffer(float[] data, int channels, float[] clip, ref int cursor, float posWidth, float posHeight, 
            float volume, ref bool singleShot, ref bool eof)
        {
            int heightIndex, widthIndex, delay;
            
            float strength, leftGain = 0.0f, rightGain = 0.0f, leftSample = 0.0f, rightSample = 0.0f;
            
            // Don't loop through this function if clip reached EOF or if invalid clip. 
            if ((eof == false) || (singleShot == true))
            {
                // If invalid clip don't do anything
                if (invalidClip == false)
                {
                   // Height index is flipped so a higher position maps to a lower mDv index; it is
                   // clamped to 0..Height*positionQuality-1 before use.
                   heightIndex = (int)((float)Height * positionQuality - (int)((posHeight * invertHeightFloat - offsetCoordinates.y) / (resolutionHeight) + ((float)Height * positionQuality / 2)));
                    
                   if (heightIndex <= 0)
                   {
                      heightIndex = 0;
                   }
                   
                   if (heightIndex >= Height * positionQuality)
                   {
                        heightIndex = ((Height * positionQuality) - 1);
                   }
                   
                   // Echo offset in samples; dividing by 5 and then rounding down to even keeps
                   // the delay on a left-sample boundary so that +1 still reads the right channel.
                   delay = (int)(mDv[heightIndex]);
                   
                   delay /= 5;
                   delay -= delay % 2;
                   
                   // Width index centres the source at Width/2 and is clamped to 0..Width-1. With
                   // Width 40, a source at the offset maps to index 20.
                   widthIndex = (int)((posWidth * invertWidthFloat - offsetCoordinates.x)  / (resolutionWidth) + ((float)Width / 2));
                    
                   if (widthIndex <= 0) widthIndex = 0;
                   if (widthIndex >= Width) widthIndex = (Width - 1);
                   
                   // Pan strength comes from the sine of a quarter turn scaled by |mDh|. When
                   // horizontalStrength is 1 and |mDh| is 1, the quieter side drops to 0.
                   strength = 1 - horizontalStrength * (float)Math.Sin((1.5708f * Math.Abs(mDh[widthIndex])));
                   
                   // A non-negative mDh attenuates the left output and a negative one attenuates
                   // the right; the other side stays at full level.
                   if (mDh[widthIndex] >= 0)
                   {
                      leftGain = strength;
                      rightGain = 1;
                   }
                   
                   if (mDh[widthIndex] < 0)
                   {
                      rightGain = strength;
                      leftGain = 1;
                   }
                   
                   volume *= overallVolume;
                   volume *= overallVolumeMute;
                          
                   // The loop stops early once a non-looping clip hits EOF, leaving the rest of
                   // the buffer untouched for this source.
                   for (int i = 0; ((i < data.Length) && ((eof == false) ||  (singleShot == true))); i += channels)
                   {
                      // positionQuality stretched frames are averaged into one output frame, so
                      // the cursor advances positionQuality frames per output frame.
                      for (int j = 0; j < positionQuality * channels; j+=channels)
                      {
                         leftSample += clip[cursor + j] * leftGain * volume;
                         rightSample += clip[cursor + j + 1] * rightGain * volume;
                         
                         // The echo is added only while the delayed read stays inside the clip.
                         // Near the end the echo is dropped rather than wrapped.
                         if (cursor + delay + channels * positionQuality < clip.Length)
                         {
                            leftSample += clip[cursor + j + delay] * leftGain * volume * verticalStrength;
                            rightSample += clip[cursor + j + delay + 1] * rightGain * volume * verticalStrength;
                         }
                      }          
                      
                      // Dividing by positionQuality undoes the summing of the duplicated frames.
                      leftSample /= positionQuality;
                      rightSample /= positionQuality;
                    
                      // Samples are added to data, not assigned, so several sources and the
                      // AudioSource output mix together. data[i + 1] assumes at least two output
                      // channels.
                      data[i] += leftSample;
                      data[i + 1] += rightSample;
                      leftSample = 0;
                      rightSample = 0;
                      cursor += channels * (positionQuality); 
                      
                    // At the end of the clip the cursor wraps to 0. It sets EOF only when loop is
                    // off, and a pending single shot is consumed here.
                    if (cursor >= clip.Length)
                    {
                       cursor = 0;
                       if (loop == false)
                       {
                          eof = true;
                       }
                       
                       if (singleShot == true) singleShot = false;
                    }
                  }
               }
            }
        }
    }
}
