/*
 * Scrolls a looping parallax backdrop for the memory racer. Setup stores the row data and the two
 * end points, fills three item rows and two cloud layers between them, then starts the background
 * track on the AudioSource fetched in Awake, so Awake must have run before Setup. Each frame
 * Update moves every object left at its layer's speed and, once it passes leftSide, jumps it
 * forward by the full span so the strip repeats. Clouds drift at all times, while the three item
 * rows move only while IsRunning is true.
 */
using System.Collections.Generic;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Platypus.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.MemoryRacer
{
    public class Background : MonoBehaviour
    {
        /// <summary>
        /// Ends of the strip. Objects start at leftSide and wrap once they pass its x, and the span
        /// between the two ends sets both the fill length and the jump size. Setup overwrites both
        /// values.
        /// </summary>
        [SerializeField] private Vector3 leftSide = Vector3.left * 5;  
        [SerializeField] private Vector3 rightSide = Vector3.right * 5;

        public bool IsRunning = false;
        /// <summary>
        /// Base scroll rate in units per second; each layer multiplies it by its own factor.
        /// </summary>
        public float Speed = 1;

        /// <summary>
        /// Objects created by PopulateRow for each row, kept so Update can move them and Clear can
        /// drop them.
        /// </summary>
        private List<GameObject> closeItems = new List<GameObject>();
        private List<GameObject> midItems = new List<GameObject>();
        private List<GameObject> farItems = new List<GameObject>();

        [SerializeField] private List<GameObject> clouds;

        /// <summary>
        /// Copies of random prefabs from clouds, split into a faster near layer and a smaller,
        /// fainter far layer.
        /// </summary>
        private List<GameObject> nearClouds = new List<GameObject>();
        private List<GameObject> farClouds = new List<GameObject>();
        
        [SerializeField] private MemoryRacerBackground backgroundData;

        private AudioSource bgAudio;

        private void Awake()
        {
            bgAudio = gameObject.GetComponent<AudioSource>(true);
            bgAudio.loop = true;
        }

        public void Setup(MemoryRacerBackground data, Vector3 leftPos, Vector3 rightPos)
        {
            backgroundData = data;
            leftSide = leftPos;
            rightSide = rightPos;
            Populate();

            // The clip is set and played only after Populate has built the rows; the source was
            // already set to loop in Awake.
            bgAudio.clip =  Sounds.Instance.GetAudio(backgroundData.BackgroundAudio);
            bgAudio.Play();
        }

        public void EnableAudio(bool isOn)
        {
            // Setup and Awake may not have run yet, so a missing source is ignored.
            if (bgAudio == null) { return; }
            
            if (isOn)
            {
                AudioManager.Instance.FadeAudioVolume(bgAudio, 1.0f, 0.5f);
            }
            else
            {
                AudioManager.Instance.FadeAudioVolume(bgAudio, 0.0f, 0.5f);
            }
        }
        
        private void Update()
        {
            // Wrap offset. With leftSide (-5,0,0) and rightSide (5,0,0) it is (10,0,0), so an
            // object that slips to x = -5.1 reappears at x = 4.9. The whole vector is added, so
            // any y or z difference between the ends shifts the object as well.
            Vector3 relativePos = rightSide - leftSide;

            // Near clouds move at 0.8 of Speed and far clouds below at 0.6, so the far layer
            // trails behind.
            Vector3 delta = Vector3.left * Speed * 0.8f * Time.deltaTime;
            foreach (GameObject g in nearClouds)
            {
                g.transform.position += delta;
                if (g.transform.position.x < leftSide.x)
                {
                    g.transform.position += relativePos;
                }
            }

            Vector3 farCloudDelta = Vector3.left * Speed * 0.6f * Time.deltaTime;
            foreach (GameObject g in farClouds)
            {
                g.transform.position += farCloudDelta;
                if (g.transform.position.x < leftSide.x)
                {
                    g.transform.position += relativePos;
                }
            }

            // The rows below read their speed from backgroundData, and they stay still until the
            // race runs.
            if (!IsRunning) { return; }

            // Row speed is Speed times that row's SpeedMultiplier, looked up again every frame.
            Vector3 closeDelta = Vector3.left * Speed * backgroundData.GetRowConfig(MemoryRacerBackground.Rows.Close).SpeedMultiplier * Time.deltaTime;
            foreach(GameObject g in closeItems)
            {
                g.transform.position += closeDelta;
                if (g.transform.position.x < leftSide.x)
                {
                    g.transform.position += relativePos;
                }
            }
            Vector3 midDelta = Vector3.left * Speed * backgroundData.GetRowConfig(MemoryRacerBackground.Rows.Mid).SpeedMultiplier * Time.deltaTime;
            foreach(GameObject g in midItems)
            {
                g.transform.position += midDelta;
                if (g.transform.position.x < leftSide.x)
                {
                    g.transform.position += relativePos;
                }
            }

            Vector3 farDelta = Vector3.left * Speed * backgroundData.GetRowConfig(MemoryRacerBackground.Rows.Far).SpeedMultiplier * Time.deltaTime;
            foreach (GameObject g in farItems)
            {
                g.transform.position += farDelta;
                if (g.transform.position.x < leftSide.x)
                {
                    g.transform.position += relativePos;
                }
            }
        }
        
        [ContextMenu("Populate")]
        private void Populate()
        {
            // Clear removes earlier children and empties the lists, so calling Populate again
            // replaces the scene instead of adding to it.
            Clear();
            // Rows are filled along the straight line between the ends, out to its length.
            float goalDistance = (rightSide - leftSide).magnitude;

            MemoryRacerBackground.Rows row = MemoryRacerBackground.Rows.Far;
            MemoryRacerBackground.RowConfig config = backgroundData.GetRowConfig(row);
            // Rows are built far, then mid, then close. The lambda asks backgroundData for a
            // prefab for each spawned item, so a row can mix prefabs.
            PopulateRow(ref farItems, config, ()=> backgroundData.GetObjectPrefab(MemoryRacerBackground.Rows.Far), 0, goalDistance);

            row = MemoryRacerBackground.Rows.Mid;
            config = backgroundData.GetRowConfig(row);
            PopulateRow(ref midItems, config, ()=> backgroundData.GetObjectPrefab(MemoryRacerBackground.Rows.Mid), 0, goalDistance);

            row = MemoryRacerBackground.Rows.Close;
            config = backgroundData.GetRowConfig(row);
            PopulateRow(ref closeItems, config, ()=> backgroundData.GetObjectPrefab(MemoryRacerBackground.Rows.Close), 0, goalDistance);


            // Heights above leftSide at which a cloud may sit; each cloud takes the one at the
            // index ManagedRandom returns.
            float[] cloudLayers = {8f, 2f, 5f, 4f, 7f};

            ManagedRandom rand = new ManagedRandom(cloudLayers.Length);

            // Near clouds are spaced 1.5 to 2 units apart along x and stop once f reaches the span
            // length minus 1.5. With a 10 unit span, clouds are placed while f is below 8.5.
            for (float f = 0f; f < goalDistance - 1.5f; f+= Random.Range(1.5f, 2f))
            {
                GameObject cloud = Instantiate(clouds.GetRandom(), leftSide + Vector3.right * f + Vector3.up*cloudLayers[rand.GetRandom()], Quaternion.identity, transform);

                nearClouds.Add(cloud);
            }
            // Far clouds use wider spacing of 2 to 2.5 units, and are shrunk and faded to 0.6 of
            // their scale and alpha.
            for (float f = 0f; f < goalDistance - 2f; f+= Random.Range(2f, 2.5f))
            {
                GameObject cloud = Instantiate(clouds.GetRandom(), leftSide + Vector3.right * f + Vector3.up*cloudLayers[rand.GetRandom()], Quaternion.identity, transform);
                cloud.transform.localScale *= 0.6f;
                // Only the first SpriteRenderer found in the cloud is faded; a cloud with no
                // SpriteRenderer keeps full alpha.
                SpriteRenderer sr = cloud.GetComponentInChildren<SpriteRenderer>();
                if(sr != null){
                    Color c = sr.color;
                    c.a *= 0.6f;
                    sr.color = c;
                }
                farClouds.Add(cloud);
            }
        }

        /// <summary>
        /// Walks a distance f from startDistance toward targetDistance in random steps of
        /// MinDistance to MaxDistance, and at each step spawns an item with chance SpawnOdds. Each
        /// item sits at leftSide plus f along the normalized left-to-right direction, lowered by a
        /// random amount up to HeightVariation. The step is added whether or not an item spawns, so
        /// the loop ends only when the config's distances move f forward. Example: steps of 1 to 2
        /// over a target of 10 give between 5 and 10 rolls.
        /// </summary>
        private void PopulateRow(ref List<GameObject> items, MemoryRacerBackground.RowConfig config, System.Func<GameObject> itemProvider, float startDistance, float targetDistance)
        {
            Vector3 guideline = rightSide - leftSide;
            guideline = guideline.normalized;

            for (float f = startDistance; f < targetDistance;)
            {

                // Random.value lies in 0..1, so a SpawnOdds of 1 spawns an item at every step.
                if (Random.value <= config.SpawnOdds)
                {
                    GameObject goa = Instantiate(itemProvider.Invoke(), leftSide + guideline * f + Vector3.down * Random.Range(0, config.HeightVariation), Quaternion.identity,
                        transform);
                    items.Add(goa);
                }

                f += Random.Range(config.MinDistance, config.MaxDistance);
            }
        }

        [ContextMenu("Clear")]
        private void Clear()
        {
            // Destroys every child of this object, which covers all spawned items and clouds, then
            // drops the stale references.
            transform.DestroyAllChildren();
            closeItems.Clear();
            midItems.Clear();
            farItems.Clear();
            nearClouds.Clear();
            farClouds.Clear();
        }

        /// <summary>
        /// Editor guide lines drawn from each end to this object, green for the left end and blue
        /// for the right.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(leftSide, transform.position);

            Gizmos.color = Color.blue;
            Gizmos.DrawLine(rightSide, transform.position);
        }
    }
}
