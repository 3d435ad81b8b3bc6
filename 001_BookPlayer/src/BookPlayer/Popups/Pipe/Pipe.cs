/*
 * A rotation puzzle built from one image. Create cuts a texture into rows × columns RawImage
 * pieces through uvRect. OnEnable waits, turns every non-static piece to a random quarter turn and
 * then enables input. CheckCompletion, called by the pieces, fires onComplete once all pieces are
 * upright, after the victory sound if one is set. OnDisable stops the tweens and destroys the
 * board's children.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BookPlayer.Popups.Pipe
{
    public class Pipe : MonoBehaviour
    {
        public Player player;
        public RectTransform board;
        public Canvas pipeCanvas;

        [NonSerialized] public AudioClip victoryAudio;
        [NonSerialized] public AudioClip matchAudio;
        [NonSerialized] public AudioClip rotationAudio;
        [NonSerialized] public bool interactable;

        private Action onComplete;

        private Piece[] pieces;
        private AudioSource victoryAudioSource;

        public void CheckCompletion()
        {
            foreach (var piece in pieces)
            {
                if (!piece.IsValid())
                {
                    return;
                }
            }
            // onComplete is cleared after it runs, so a later check with every piece still valid
            // does not fire it again.
            if (onComplete != null)
            {
                interactable = false;
                if (victoryAudio != null)
                {
                    victoryAudioSource = player.audioManager.PlaySoundShot(victoryAudio, 1f, () => {
                        onComplete();
                        onComplete = null;
                    });
                }
                else
                {
                    onComplete();
                    onComplete = null;
                }
            }
        }

        public void SetSortingOrder(int sortingOrder)
        {
            pipeCanvas.sortingOrder = sortingOrder;
        }

        public void Create(Texture2D image, int columns, int rows, int width, int height, int[] ignored, Action onComplete)
        {
            this.onComplete = onComplete;

            var boardWidth = 1024;
            var boardHeight = 768;

            // The given size is used only if it fits within 1024×768; otherwise the board stays
            // 1024×768. Example: 800×600 is kept, while 1200×600 becomes 1024×768.
            if (width <= boardWidth && height <= boardHeight)
            {
                boardWidth = width;
                boardHeight = height;
            }

            board.sizeDelta = new Vector2(boardWidth, boardHeight);
            pieces = new Piece[rows * columns];

            var oy = boardHeight / 2f;
            var ox = boardWidth / 2f;

            // Integer division: 1024 over 3 columns gives 341-pixel pieces, leaving 1 pixel
            // unused.
            var pieceWidth = boardWidth / columns;
            var pieceHeight = boardHeight / rows;

            var spreadX = 1f / columns;
            var spreadY = 1f / rows;

            var index = 0;
            for (var row = 0; row < rows; ++row)
            {
                // y grows with row from −oy, and the uv top grows with row from 0. Row 0 therefore
                // sits at the bottom of the board and shows the bottom strip of the texture.
                var y = row * pieceHeight - oy;
                for (var column = 0; column < columns; ++column)
                {
                    var x = column * pieceWidth - ox;

                    var pieceGo = new GameObject();
                    pieceGo.transform.SetParent(board);

                    var piece = pieceGo.AddComponent<Piece>();
                    piece.pipe = this;

                    var pieceTransform = pieceGo.AddComponent<RectTransform>();
                    pieceTransform.sizeDelta = new Vector3(pieceWidth, pieceHeight, 1);
                    pieceTransform.localPosition = new Vector3(x + (pieceWidth * 0.5f), y + (pieceHeight * 0.5f), 0);
                    pieceTransform.localScale = Vector3.one;
                    pieceTransform.localEulerAngles = Vector3.zero;

                    // The ignored list uses 1-based piece indices, so entry 1 means the first
                    // piece.
                    piece.isStatic = Array.IndexOf(ignored, index + 1) >= 0;

                    var rawImage = pieceGo.AddComponent<RawImage>();
                    rawImage.texture = image;

                    var left = column * spreadX;
                    var top = row * spreadY;
                    rawImage.uvRect = new Rect(left, top, spreadX, spreadY);

                    pieces[index] = piece;

                    index++;
                }
            }

            // Input stays off until OnEnable has finished scrambling the pieces.
            interactable = false;
        }

        private void OnEnable()
        {
            Tween.Delay(1.5f, () =>
            {
                // A random swap pass shuffles the animation order only. Piece
                // positions are unchanged, and CheckCompletion works in any order.
                for (var i = pieces.Length - 1; i > 0; --i)
                {
                    var j = UnityEngine.Random.Range(0, i + 1);
                    var swap = pieces[i];
                    pieces[i] = pieces[j];
                    pieces[j] = swap;
                }
                var delay = 0f;
                foreach (var piece in pieces)
                {
                    if (!piece.isStatic)
                    {
                        Tween.Scale(piece, 0.12f, delay).To(1.1f, 1.1f).PingPong.Start();
                        // The target is 0, 90, 180 or 270 degrees. A target of 0 leaves a piece
                        // already solved.
                        Tween.Rotate(piece, 0.25f, delay).ToZ(UnityEngine.Random.Range(0, 4) * 90).Start();
                        // The delays step evenly, so every piece has started within half a second.
                        delay += 0.5f / pieces.Length;
                    }
                }
                Tween.Delay(0.75f, () =>
                {
                    // Input is enabled 0.75 s after the scramble is launched, which is 2.25 s
                    // after enabling.
                    interactable = true;
                }).Target(this).Start();
            }).Target(this).Start();
        }

        private void OnDisable()
        {
            if (victoryAudioSource != null)
            {
                Tween.Stop(victoryAudioSource);
                Destroy(victoryAudioSource);
                victoryAudioSource = null;
            }

            Tween.Stop(this);
            if (pieces != null)
            {
                foreach (var piece in pieces)
                {
                    Tween.Stop(piece);
                }
            }
            foreach (Transform child in board.transform)
            {
                Destroy(child.gameObject);
            }
        }
    }
}
