// Stand-in for UnityEngine.LayerMask (the project's layer names and the physics layer collision matrix).
namespace UnityEngine
{
    public partial struct LayerMask
    {
        int mask;

        public int value { get { return mask; } set { mask = value; } }

        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int i) { return new LayerMask { mask = i }; }

        // The project's layers: Unity's built-ins and the names src uses.
        static readonly string[] names = {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "Terrains", "Runway", "Structures", "Aircraft", "Vehicles", "Persons", "ProxyColliders", "ProxyCollPersOnly",
            "CargoItems", "Wrecks", "NearRender", "FarRender", "IgnoreControllables" };

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < names.Length; i++)
                if (names[i] == layerName) return i;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) m |= 1 << l;
            }
            return m;
        }

        // Layer collision matrix (project physics settings): which layers a layer collides with.
        // Interior proxies carry persons, vehicles and cargo but never touch the aircraft they copy;
        // those riders don't touch the aircraft layer either. Render-only layers behave as Default.
        static int[] matrix;

        internal static int CollisionMask(int layer)
        {
            if (matrix == null)
            {
                matrix = new int[32];
                for (int i = 0; i < 32; i++) matrix[i] = ~0;
                int ui = 5, aircraft = 11, vehicles = 12, persons = 13, proxy = 14, proxyPers = 15, cargo = 16, wrecks = 17, ignoreCtrl = 20;
                Ignore(ui, ~(1 << ui));
                Ignore(proxy, ~((1 << persons) | (1 << vehicles) | (1 << cargo)));
                Ignore(proxyPers, ~(1 << persons));
                Ignore(aircraft, (1 << persons) | (1 << vehicles) | (1 << cargo));
                Ignore(ignoreCtrl, (1 << aircraft) | (1 << vehicles) | (1 << persons) | (1 << cargo));
                Ignore(wrecks, (1 << proxy) | (1 << proxyPers));
            }
            return matrix[layer & 31];
        }

        static void Ignore(int layer, int others)
        {
            for (int i = 0; i < 32; i++)
                if ((others & (1 << i)) != 0) { matrix[layer] &= ~(1 << i); matrix[i] &= ~(1 << layer); }
        }
    }
}
