/*
 * Plays a customer's emotional reaction. Each emotion pairs a type with particle systems under a
 * parent, an optional sprite and a sound name. Awake caches each emotion's particle systems,
 * OnEnable hides every sprite, and TriggerEmotion restarts the matching particles, shows its
 * sprite and plays its sound through the audio manager.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class CustomerEmoter : MonoBehaviour
{
    public enum CustomerEmotionType
    {
        Surprised,
        Questioning,
        Happy
    }
    
    [Serializable]
    public class CustomerEmotion
    {
        public CustomerEmotionType type;
        public GameObject particleParent;
        public GameObject sprite;
        public string soundEffect;

        private List<ParticleSystem> particles;

        public void Initialize()
        {
            particles = new List<ParticleSystem>();

            if (particleParent == null)
                return;
            
            // Only direct children of the parent are collected, not deeper descendants.
            foreach (Transform t in particleParent.transform)
            {
                particles.Add(t.GetComponent<ParticleSystem>());
            }
        }

        public void TriggerParticles()
        {
            particles.ForEach(particleSystem =>
            {
                // Stopping before playing restarts a system from the beginning even if it is
                // already playing.
                particleSystem.Stop();
                particleSystem.Play();
            });
        }

        public void TriggerSprite()
        {
            if (sprite != null)
            {
                // The sprite stays visible until the next OnEnable hides it.
                sprite.SetActive(true);
            }
        }
    }

    [SerializeField] public List<CustomerEmotion> emotions;

    private AudioManager audioManager;
    
    void Awake()
    {
        foreach (var emotion in emotions)
        {
            emotion.Initialize();    
        }
    }

    void OnEnable()
    {
        foreach (var emotion in emotions)
        {
            if (emotion.sprite != null)
            {
                emotion.sprite.SetActive(false);
            }
        }
    }

    public void TriggerEmotion(CustomerEmotionType emotion)
    {
        // The first emotion with the requested type is used.
        var customerEmotion = emotions.Find(e => e.type == emotion);
        customerEmotion.TriggerParticles();
        customerEmotion.TriggerSprite();
        
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound(customerEmotion.soundEffect);
    }
}
