/*
 * Removes an effect object after `time` seconds. When the object is spawned on a running network,
 * only the server waits and then despawns it. Otherwise it is destroyed locally, either directly
 * after the delay or, with isAlpha set and a renderer assigned, after a fade of the material's
 * tint alpha lasting fadeDuration.
 */
using Cysharp.Threading.Tasks;
using System.Collections;
using System.Threading;
using System;
using PurrNet;
using UnityEngine;

namespace Prefabs.Effects.Unused.Effects_01.Prefebs
{
    public class DestroyForTime : NetworkBehaviour
    {
        public float time;
        public bool isAlpha;
        public float fadeDuration = 0.5f; // Время исчезновения

        [SerializeField] private ParticleSystemRenderer _psRenderer;

        private Material _material;
        private static readonly int TINT_COLOR = Shader.PropertyToID("_TintColor"); // ID свойства шейдера

        void Start()
        {
            // Clients of a spawned object return here and schedule nothing.
            if (NetworkManager.main != null && isSpawned)
            {
                if (!isServer) return;
                DespawnAfterDelayAsync(this.GetCancellationTokenOnDestroy()).Forget();
            }
            else
            {
                if (isAlpha && _psRenderer != null)
                {
                    // Renderer.material gives this renderer its own material instance, so the fade
                    // does not change other objects sharing the material.
                    _material = _psRenderer.material;
                    StartCoroutine(FadeAndDestroy());
                }
                else
                {
                    UnityProxy.Destroy(gameObject, time);
                }
            }
        }

        private async UniTaskVoid DespawnAfterDelayAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Negative times are clamped to 0. Destroying the object cancels the token, and
                // the catch leaves the method quietly.
                await UniTask.Delay(TimeSpan.FromSeconds(Mathf.Max(0f, time)), cancellationToken: cancellationToken);
            }
            catch (System.OperationCanceledException)
            {
                return;
            }

            // Unity's null check detects an object destroyed during the wait.
            if (this == null) return;
            // Despawns through the network while still spawned on the server, otherwise destroys
            // locally.
            if (isServer && isSpawned) Despawn();
            else if (gameObject != null) UnityProxy.Destroy(gameObject);
        }

        private IEnumerator FadeAndDestroy()
        {
            yield return new WaitForSeconds(time);

            Color color = GetMaterialColor();
            float startAlpha = color.a;
            float t = 0;

            // Lerp clamps its factor, so alpha reaches exactly 0 on the frame t passes
            // fadeDuration. For example, startAlpha 1, fadeDuration 0.5 and t 0.25 give alpha 0.5.
            // With fadeDuration 0 or less, the loop is skipped and the object is destroyed without
            // fading.
            while (t < fadeDuration)
            {
                t += Time.deltaTime;
                color.a = Mathf.Lerp(startAlpha, 0.0f, t / fadeDuration);
                SetMaterialColor(color);
                yield return null;
            }

            UnityProxy.Destroy(gameObject);
        }

        /// <summary>
        /// Without a _TintColor property, the start alpha is 1 and SetMaterialColor changes
        /// nothing, so the object simply disappears after time plus fadeDuration.
        /// </summary>
        private Color GetMaterialColor()
        {
            if (_material.HasProperty(TINT_COLOR))
                return _material.GetColor(TINT_COLOR);

            return Color.white; // Если свойства нет, возвращаем белый по умолчанию
        }

        private void SetMaterialColor(Color color)
        {
            if (_material.HasProperty(TINT_COLOR))
                _material.SetColor(TINT_COLOR, color);
        }
    }
}
