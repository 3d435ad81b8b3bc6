/*
 * Side menu that shows the user's avatar, opens settings behind a parental gate, and plays pulse
 * animations for the like and shelf icons.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BookStore
{
    namespace EVMETOR
    {
        public class SideMenu : MonoBehaviour
        {
            public RawImage avatar;
            public Toggle toogleSettings;

            public RectTransform rectLike;
            public RectTransform rectShelf;

            void Start()
            {
                SetAvatar(UserPreferences.instance.Avatar);
            }

            /// <summary>
            /// Saves the avatar name, then loads its texture. The previous texture is destroyed
            /// before the new one is assigned, because the menu owns the loaded texture, and
            /// OnDestroy frees the last one.
            /// </summary>
            public void SetAvatar(string avatarName)
            {
                UserPreferences.instance.Avatar = avatarName;
                AssetsManager.instance.Load(avatarName, 1, (texture) =>
                    {
                        if (avatar.texture != null)
                        {
                            Destroy(avatar.texture);
                            avatar.texture = null;
                        }
                        avatar.texture = texture;
                    });
            }

            public void BtnSettingsClicked()
            {
                // A toggle that is already on needs no gate. Otherwise it is turned on only after
                // the gate passes.
                if (toogleSettings.isOn)
                {
                    return;
                }

                WindowsController.ShowParenGate((res) => 
                {
                    if(res)
                        toogleSettings.isOn = true;
                });
            }

            public void AnimateLiked()
            {
                Amimate(rectLike.gameObject);
            }

            public void AnimateShelf()
            {
                // The shelf pulse starts after a 0.5 delay, while the like pulse in AnimateLiked
                // starts at once.
                Tween.Delay (0.5f, () =>
                {
                    Amimate(rectShelf.gameObject);
                }).Start();
            
            }

            /// <summary>
            /// Chains four 0.1 scale tweens, each started when the previous one completes, going to
            /// 1.5, then 1, then 1.2, then back to 1. The result is two pulses, the second one
            /// smaller.
            /// </summary>
            private void Amimate(GameObject obj)
            {
                Tween.Scale(obj, 0.1f, 0f).To(1.5f, 1.5f, 1f).OnComplete(() =>
                {
                    Tween.Scale(obj, 0.1f, 0f).To(1f, 1f, 1f).OnComplete(() =>
                    {
                        Tween.Scale(obj, 0.1f, 0f).To(1.2f, 1.2f, 1f).OnComplete(() =>
                        {
                            Tween.Scale(obj, 0.1f, 0f).To(1f, 1f, 1f).OnComplete(() =>
                                {
                                }).Start();
                        }).Start();
                    }).Start();
                }).Start();
            }

            /// <summary>
            /// Frees the loaded avatar texture when the menu is destroyed.
            /// </summary>
            void OnDestroy()
            {
                if (avatar.texture != null)
                {
                    Destroy(avatar.texture);
                    avatar.texture = null;
                }
            }
        }
    }
}
