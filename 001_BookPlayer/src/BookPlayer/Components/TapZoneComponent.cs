/*
 * Provides an invisible tap target: one disabled 10×10 box collider, created only if none exists,
 * with rendering skipped. Initializing from another MeshComponent only builds this collider.
 */
using System.Collections;
using UnityEngine;

namespace BookPlayer.Components
{
    public class TapZoneComponent : MeshComponent
    {
        protected override void CreateMesh(Hashtable data) {
            if (this.meshCollider == null) {
                BoxCollider boxCollider = this.gameObject.AddComponent<BoxCollider>();
                boxCollider.size = new Vector3(10f, 10f, 0.001f);
                boxCollider.enabled = false;
                this.meshCollider = boxCollider;
            }
        }

        public override void Initialize(MeshComponent m) {
            CreateMesh(null);
        }

        protected override void CreateRenderer(Hashtable data) {
        }
    }
}
