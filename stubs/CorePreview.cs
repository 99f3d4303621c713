// Stand-in for the core plug-in's preview renderers, in namespace ValheimArmory. No drawing
// happens here: PreviewRenderer keeps the character preview's camera (target, yaw, pitch, distance,
// pan) and maps panel pixels to world rays and back with a simple orthographic view; ItemPreview
// really builds the item copy with one child per decoration and keeps its own camera state.
using System.Collections.Generic;
using UnityEngine;

namespace ValheimArmory
{
    public static class PreviewRenderer
    {
        public static RenderTexture Texture { get; private set; }
        public static Player Target { get; private set; }
        public static float Yaw, Pitch, Distance = 3f;
        public static Vector2 PanOffset;
        public static int Width = 600, Height = 600, Frames;

        private static readonly Vector2[] Views = { new Vector2(0f, 180f), new Vector2(0f, 0f), new Vector2(0f, 90f), new Vector2(0f, -90f), new Vector2(89f, 180f) };

        public static void Show(Player p)
        {
            Target = p;
            if (Texture == null || Texture.width != Width || Texture.height != Height) Texture = new RenderTexture(Width, Height, 24);
        }
        public static void Hide() => Target = null;
        public static void Render() { if (Target != null) Frames++; }
        public static void SetAspect(int w, int h) { Width = w; Height = h; }
        public static void SetView(int i) { i = Mathf.Clamp(i, 0, Views.Length - 1); Pitch = Views[i].x; Yaw = Views[i].y; }
        public static void Rotate(float dx, float dy) { Yaw += dx * 0.5f; Pitch = Mathf.Clamp(Pitch + dy * 0.5f, -89f, 89f); }
        public static void Zoom(float d) => Distance = Mathf.Clamp(Distance - d, 0.5f, 8f);
        public static void Pan(float dx, float dy) => PanOffset += new Vector2(dx, dy) * 0.002f;
        public static void RecenterModel() { Yaw = 180f; Pitch = 0f; Distance = 3f; PanOffset = Vector2.zero; }

        private static Quaternion CamRot => Quaternion.Euler(Pitch, Yaw, 0f);
        public static Vector3 CamForward => CamRot * Vector3.forward;
        private static Vector3 Focus =>
            (Target != null ? Target.transform.position + new Vector3(0f, 1f, 0f) : Vector3.zero)
            + CamRot * new Vector3(PanOffset.x, PanOffset.y, 0f);

        // World units across the panel's width.
        private static float Span => Distance;

        public static bool WorldToPanel(Vector3 world, Rect tex, out Vector2 px)
        {
            Vector3 rel = Quaternion.Inverse(CamRot) * (world - Focus);
            float k = tex.width / Span;
            px = new Vector2(tex.center.x + rel.x * k, tex.center.y - rel.y * k);
            return rel.z > -Distance;
        }

        public static Ray PanelRay(Vector2 mouse, Rect tex)
        {
            float k = Span / tex.width;
            var local = new Vector3((mouse.x - tex.center.x) * k, -(mouse.y - tex.center.y) * k, -Distance);
            return new Ray(Focus + CamRot * local, CamForward);
        }
    }

    public static class ItemPreview
    {
        public static RenderTexture Texture { get; private set; }
        public static GameObject Root { get; private set; }
        public static float Yaw, Pitch, Distance = 2f;
        public static int Frames;
        private static string _sig;

        // Rebuilds the copy when the prefab or any decoration changed.
        public static void Sync(string prefab, List<VgAttach.ItemDecor> decor)
        {
            var sb = new System.Text.StringBuilder(prefab ?? "");
            if (decor != null)
                foreach (var d in decor) sb.Append('|').Append(d.slot).Append(d.prefab).Append(d.pos).Append(d.rot).Append(d.scale);
            string sig = sb.ToString();
            if (sig == _sig && Root != null) return;
            _sig = sig;
            if (Root != null) Object.Destroy(Root);
            Root = null;
            GameObject src = ObjectDB.instance != null && prefab != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            if (src == null) return;
            Root = Object.Instantiate(src);
            if (decor == null) return;
            foreach (var d in decor)
            {
                GameObject dsrc = ObjectDB.instance.GetItemPrefab(d.prefab);
                GameObject go = dsrc != null ? Object.Instantiate(dsrc, Root.transform) : new GameObject(d.prefab);
                go.name = "decor:" + d.slot + ":" + d.prefab;
                go.transform.SetParent(Root.transform, false);
                go.transform.localPosition = d.pos;
                go.transform.localRotation = Quaternion.Euler(d.rot);
                go.transform.localScale = new Vector3(d.scale, d.scale, d.scale);
            }
        }

        public static void Render()
        {
            if (Root == null) return;
            if (Texture == null) Texture = new RenderTexture(512, 512, 24);
            Frames++;
        }
        public static void Zoom(float d) => Distance = Mathf.Clamp(Distance - d, 0.3f, 6f);
        public static void Rotate(float dx, float dy) { Yaw += dx * 0.5f; Pitch = Mathf.Clamp(Pitch + dy * 0.5f, -89f, 89f); }
    }
}
