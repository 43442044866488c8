/*
 * Bends TextMeshPro text into an arch by moving and rotating each visible character's quad along
 * an animation curve. WarpText runs once in Start, and again from the OnPreRenderText callback
 * whenever the text regenerates its mesh. The _isBusy flag keeps that callback from starting a
 * nested warp while WarpText's own forced mesh update is running.
 */
using TMPro;
using UnityEngine;

namespace Tools.TMPro
{
    /// <summary>
    /// Applies a curved arch effect to TextMeshPro text by warping each visible character's vertices along a configurable animation curve.
    /// </summary>
    public class CurvedText : MonoBehaviour
    {
        /// <summary>
        /// The default curve is 0 at both ends and 1 in the middle, so the middle characters rise
        /// highest.
        /// </summary>
        [SerializeField] AnimationCurve _vertexCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1f), new Keyframe(1, 0));

        [SerializeField] float _curveScale = 1f;

        private TMP_Text _textComponent;
        private bool _isBusy = false;

        private void Awake()
        {
            _textComponent = gameObject.GetComponent<TMP_Text>();
        }

        private void Start()
        {
            WarpText();
            _textComponent.OnPreRenderText += Subscribe;
        }

        /// <summary>
        /// Recalculates the vertex positions of all visible characters to produce the curved arch effect.
        /// Characters are warped along the configured animation curve and rotated to follow the curve tangent.
        /// </summary>
        [ContextMenu("WarpText")]
        private void WarpText()
        {
            // Awake does not run when this is invoked from the context menu in edit mode, so the
            // component is fetched here as well.
            if (_textComponent == null)
                _textComponent = gameObject.GetComponent<TMP_Text>();

            _isBusy = true;

            _textComponent.havePropertiesChanged = true;

            // The scale is multiplied by 10: with _curveScale 1, a character at the curve's peak
            // value of 1 rises 10 units.
            var curveScale = _curveScale * 10;

            // The mesh is regenerated first, so the loop below starts from flat, unwarped vertex
            // positions.
            _textComponent.ForceMeshUpdate();
            var textInfo = _textComponent.textInfo;

            int characterCount = textInfo.characterCount;

            if (characterCount == 0)
            {
                _isBusy = false;
                return;
            }

            float startPoint = _textComponent.bounds.min.x;
            float endPoint = _textComponent.bounds.max.x;

            for (int i = 0; i < characterCount; i++)
            {
                if (!textInfo.characterInfo[i].isVisible)
                    continue;

                int vertexIndex = textInfo.characterInfo[i].vertexIndex;
                int meshIndex = textInfo.characterInfo[i].materialReferenceIndex;

                Vector3[] vertices = textInfo.meshInfo[meshIndex].vertices;
                // The pivot sits on the character's baseline, at the x midpoint between quad
                // vertices 0 and 2. The quad is shifted so this point becomes the origin before
                // rotating.
                Vector3 offsetToMidBaseline = new Vector2((vertices[vertexIndex + 0].x + vertices[vertexIndex + 2].x) / 2, textInfo.characterInfo[i].baseLine);

                vertices[vertexIndex + 0] += -offsetToMidBaseline;
                vertices[vertexIndex + 1] += -offsetToMidBaseline;
                vertices[vertexIndex + 2] += -offsetToMidBaseline;
                vertices[vertexIndex + 3] += -offsetToMidBaseline;

                // Gives the character's position across the text bounds on a 0 to 1 scale. With
                // bounds of -50 to 50, a character centred at 0 gives 0.5.
                float zeroOneXPos = (offsetToMidBaseline.x - startPoint) / (endPoint - startPoint);

                // A second sample a tiny step to the right gives the local slope of the curve.
                float zeroOneXPosDelta = zeroOneXPos + 0.0001f;

                float height11 = _vertexCurve.Evaluate(zeroOneXPos) * curveScale;
                float height12 = _vertexCurve.Evaluate(zeroOneXPosDelta) * curveScale;
                var firstVertex = new Vector3(1, 0, 0);
                var secondVertex = new Vector3(zeroOneXPosDelta * (endPoint - startPoint) + startPoint, height12) - new Vector3(offsetToMidBaseline.x, height11);
                // This is the angle between the x axis and the curve tangent, converted from
                // radians to degrees. Acos only returns values from 0 to 180.
                float angle = Mathf.Acos(Vector3.Dot(firstVertex, secondVertex.normalized)) * 57.29578f;

                Vector3 cross = Vector3.Cross(firstVertex, secondVertex);

                // The sign of the cross product separates rising from falling slopes. A tangent 10
                // degrees up gives 10; one 10 degrees down gives 350, which is the same as minus
                // 10.
                var angle2 = (cross.z > 0) ? angle : 360 - angle;

                // Rotates the quad about the pivot, then lifts it by the curve height at that
                // point.
                var rotateMat = Matrix4x4.TRS(new Vector3(0, height11, 0), Quaternion.Euler(0, 0, angle2), Vector3.one);

                vertices[vertexIndex + 0] = rotateMat.MultiplyPoint3x4(vertices[vertexIndex + 0]);
                vertices[vertexIndex + 1] = rotateMat.MultiplyPoint3x4(vertices[vertexIndex + 1]);
                vertices[vertexIndex + 2] = rotateMat.MultiplyPoint3x4(vertices[vertexIndex + 2]);
                vertices[vertexIndex + 3] = rotateMat.MultiplyPoint3x4(vertices[vertexIndex + 3]);

                vertices[vertexIndex + 0] += offsetToMidBaseline;
                vertices[vertexIndex + 1] += offsetToMidBaseline;
                vertices[vertexIndex + 2] += offsetToMidBaseline;
                vertices[vertexIndex + 3] += offsetToMidBaseline;

            }

            // Pushes the edited vertex arrays to the mesh without regenerating the text.
            _textComponent.UpdateVertexData();

            _isBusy = false;
        }

        private void Subscribe(TMP_TextInfo info)
        {
            // Empty text has nothing to warp, and calls raised while WarpText is running are
            // ignored.
            if (info.characterCount < 1)
                return;

            if (_isBusy)
                return;

            WarpText();
        }


    }
}
