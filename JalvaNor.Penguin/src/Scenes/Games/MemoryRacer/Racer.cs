/*
 * Controls the player's zeppelin: Update eases the rigidbody toward a target set by SetTarget or
 * ListenToTouch, optionally clamped to a CMZone, and tilts the sprite according to its horizontal
 * direction. Collisions with Obstacle components call their Hit unless the racer is invulnerable.
 * ReceiveShock runs a timed routine that costs one hit point and raises OnHit; after the
 * invulnerable window it swaps the sprite and the looping engine sound to match the remaining hit
 * points. Refresh restores three hit points and the base look, and Crash plays the crash particles
 * and sound.
 */
using System;
using System.Collections;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Scenes.Games.Components;
using JalvaNor.Platypus.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.MemoryRacer {
    public class Racer : MonoBehaviour {
        public float Speed = 2f; 
        public bool Track = true;

        readonly int atShocked = Animator.StringToHash("Shock");
        public bool Invulnerable { get; set; }
        public int HitPoints => hp;

        public Action OnHit;
        int hp = 3;
        readonly float invulnerableTime = 2f;
        
        [SerializeField] CMZone movementZone;
        public bool Constrain;
        [SerializeField] Rigidbody2D body;
        [SerializeField] Animator anim;
        
        [Header("zeppelin")]
        [SerializeField] SpriteRenderer zeppelinRenderer;
        [SerializeField] Sprite bodyBase,bodyDamage1,bodyDamage2,bodyShock;

        [Header("Effects")] 
        [SerializeField] ParticleSystem crashParticles;

        AudioSource audioSource;

        /// <summary>
        /// Writes straight to the AudioSource fetched in Awake, so it must not be set before Awake
        /// has run.
        /// </summary>
        public bool Mute { set => audioSource.mute = value; }

        void Awake() {
            audioSource = gameObject.GetComponent<AudioSource>(true);
            audioSource.loop = true;
            audioSource.volume = .5f;
        }

        void Start() {
            targetPosition = transform.position;
        }

        Vector3 targetPosition;

        void Update() {
            if (!Track) return;
            var distance = targetPosition - transform.position;
            Vector3 velocity;
            // This velocity only feeds the tilt logic; the actual move below does not depend on
            // Speed.
            if (distance.magnitude < Speed * Time.deltaTime) {
                velocity = Vector3.zero;
            }
            else {
                velocity = distance.normalized * Speed;
            }
            // Each frame covers 10% of the remaining gap, so a target 1 unit away is about 0.9
            // units off after one frame and 0.81 after two; zeroing velocity keeps physics from
            // adding motion of its own.
            body.position = body.position + ((Vector2)targetPosition - body.position) * .1f;
            body.velocity = Vector2.zero;
            if (velocity.x > .5f) {
                tilt += Time.deltaTime * 3f;
            }
            else if (velocity.x < -.5f) {
                tilt -= Time.deltaTime * 3f;
            }
            else {
                tilt += -tilt * 2f * Time.deltaTime;
            }

            // Tilt is kept in -1..1 and mapped linearly onto +5..-5 degrees, so tilt 0 gives 0
            // degrees and tilt 1 gives -5; steering right raises tilt by 3 per second, so from
            // rest the sprite is fully tilted after about a third of a second.
            tilt = Mathf.Clamp(tilt, -1f, 1f);
            transform.localEulerAngles = Vector3.forward * Mathf.Lerp(tiltAngle, -tiltAngle, (tilt + 1f) / 2f);
        }

        const float tiltAngle = 5f;
        const float tiltOffset = .5f;
        float tilt;

        void OnCollisionEnter2D(Collision2D other) {
            if (Invulnerable) return;

            var obstacle = other.gameObject.GetComponent<Obstacle>();
            if (obstacle != null) {
                obstacle.Hit(this);
            }
        }

        public void ReceiveShock() {
            StartCoroutine(ShockRoutine());
        }

        IEnumerator ShockRoutine() {
            audioSource.Pause();
            Invulnerable = true;
            hp--;
            OnHit?.Invoke();
            zeppelinRenderer.sprite = bodyShock;
            anim.SetBool(atShocked, true);
            yield return new WaitForSeconds(invulnerableTime);

            AudioClip ac = null;
            // hp 2 and 1 choose the damaged sprites and engine loops; at 0 the clip stays null, so
            // no flying loop plays, and any other value falls to the base look.
            switch (hp) {
                default:
                    ac = Sounds.Instance.BlimpFlying;
                    zeppelinRenderer.sprite = bodyBase;
                    break;
                case 2:
                    ac = Sounds.Instance.BlimpDamagedFlying;
                    zeppelinRenderer.sprite = bodyDamage1;
                    break;
                case 1:
                    ac = Sounds.Instance.BlimpDamaged2Flying;
                    zeppelinRenderer.sprite = bodyDamage2;
                    break;
                case 0: 
                    zeppelinRenderer.sprite = bodyDamage2;
                    break;
            }

            audioSource.clip = ac;
            audioSource.Play();
            
            anim.SetBool(atShocked, false);
            Invulnerable = false;
        }

        public void SetZone(CMZone zone) {
            movementZone = zone;
        }

        public void SetTarget(Vector3 position) {
            targetPosition = position;
            ConstrainTargetPosition();
        }

        public void ListenToTouch(GameObject touchZone, Vector3 pos) {
            SetTarget(pos);
        }

        /// <summary>
        /// Clamps the target to a rectangle centred on the zone: a zone at x 0 with Width 4 limits
        /// x to -2..2. movementZone must be set whenever Constrain is on.
        /// </summary>
        void ConstrainTargetPosition() {
            if (!Constrain) return;
            targetPosition.x = Mathf.Clamp(targetPosition.x,
                movementZone.transform.position.x - movementZone.Width / 2f,
                movementZone.transform.position.x + movementZone.Width / 2f);
            targetPosition.y = Mathf.Clamp(targetPosition.y,
                movementZone.transform.position.y - movementZone.Height / 2f,
                movementZone.transform.position.y + movementZone.Height / 2f);
        }

        public void Refresh() {
            hp = 3;
            zeppelinRenderer.sprite = bodyBase;
            anim.SetBool(atShocked, false);
            crashParticles.gameObject.SetActive(false);
            body.velocity = Vector3.zero;
            audioSource.clip = Sounds.Instance.BlimpFlying;
            audioSource.Play();
        }

        public void Crash() {
            crashParticles.gameObject.SetActive(true);
            audioSource.clip = Sounds.Instance.BlimpCrash;
            audioSource.Play();
        }
    }
}
