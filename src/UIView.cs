/*
 * Reads the view file once and uses it to fill in objects. Shape adds counted or named children,
 * their components and field values to a widget, chosen by its path or by its script type;
 * DressPrefab does the same for a loaded prefab by asset path, and BuildScene creates a scene's
 * root objects. Field values are set through reflection, and object references are given as child
 * paths that are created when absent. Every public entry calls Load first, and Apply records each
 * key it has applied on an object, so repeated calls leave that object as it is.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// 视图文件（Views/views.json）：没有预制时，给出代码会数数或按名字查找的子物体，
/// 以及预制上序列化的配置值。
/// "widgets": 键为控件路径的末尾几段，每段是物体名或该物体上控件脚本的类名（"SignPanel/GridRoot"），
///   单段的键也可以是将要添加的控件脚本类名（"MultiToggle"），
///   值可含 "count"（子物体个数，名为 "0".."n-1"）或 "names"（子物体名），
///   "components"（每个子物体上添加的组件类名）、"configs"（本物体上的组件及其字段值），
///   "active": false（预制上初始隐藏的物体），"under"（上级控件名 -> 放在其下的本物体控件名，".." 为本物体的上一级）。
/// "prefabs": 键为资源路径，值为该预制上的组件及其字段值（"BattleMapConfig"），"children" 给出按名字查找的子物体。
/// "scenes": 键为场景名，值为场景的根物体（名字 -> 同 "prefabs" 的内容，"position" 为其位置）。
/// </summary>
public static class UIView
{
    /// <summary>
    /// A relative path, looked up under the application's base directory and then beside this
    /// assembly.
    /// </summary>
    public const string ViewFile = "Views/views.json";

    /// <summary>
    /// One entry of "widgets": count stays -1 when not given, and configs and under keep their
    /// default Undefined kind when absent, which Apply tests through ValueKind.
    /// </summary>
    private class WidgetShape
    {
        public string key;
        public string[] keySegments;
        public int count = -1;
        public string[] names;
        public string[] components;
        public JsonElement configs;
        public bool inactive;
        public JsonElement under;
    }

    /// <summary>
    /// Null until Load first runs; Load uses it as its done flag.
    /// </summary>
    private static List<WidgetShape> widgetShapes;
    private static Dictionary<string, JsonElement> prefabConfigs;
    private static Dictionary<string, JsonElement> sceneConfigs;
    /// <summary>
    /// Failed lookups are cached as null too, so an unknown name is searched only once.
    /// </summary>
    private static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

    private static void Load()
    {
        if (widgetShapes != null)
        {
            return;
        }
        // The collections are made before the file is looked for, so when it is missing the error
        // is logged once and later calls find nothing.
        widgetShapes = new List<WidgetShape>();
        prefabConfigs = new Dictionary<string, JsonElement>();
        sceneConfigs = new Dictionary<string, JsonElement>();

        string file = FindViewFile();
        if (file == null)
        {
            Debug.LogError("UIView: view file not found: " + ViewFile);
            return;
        }
        JsonDocumentOptions options = new JsonDocumentOptions();
        // Comments and trailing commas in the file are accepted.
        options.CommentHandling = JsonCommentHandling.Skip;
        options.AllowTrailingCommas = true;
        JsonElement root = JsonDocument.Parse(File.ReadAllText(file), options).RootElement;

        JsonElement widgets;
        if (root.TryGetProperty("widgets", out widgets))
        {
            foreach (JsonProperty property in widgets.EnumerateObject())
            {
                WidgetShape shape = new WidgetShape();
                shape.key = property.Name;
                // A one-segment key is matched by name or script type; a key of several segments
                // is matched against the end of the object's parent chain.
                shape.keySegments = property.Name.Split('/');
                JsonElement value = property.Value;
                JsonElement element;
                if (value.TryGetProperty("count", out element))
                {
                    shape.count = element.GetInt32();
                }
                if (value.TryGetProperty("names", out element))
                {
                    shape.names = ReadStrings(element);
                }
                if (value.TryGetProperty("components", out element))
                {
                    shape.components = ReadStrings(element);
                }
                if (value.TryGetProperty("configs", out element))
                {
                    shape.configs = element;
                }
                if (value.TryGetProperty("active", out element))
                {
                    // Only "active": false hides the object; true, or no entry, leaves it as it
                    // is.
                    shape.inactive = !element.GetBoolean();
                }
                if (value.TryGetProperty("under", out element))
                {
                    shape.under = element;
                }
                widgetShapes.Add(shape);
            }
        }

        JsonElement prefabs;
        if (root.TryGetProperty("prefabs", out prefabs))
        {
            foreach (JsonProperty property in prefabs.EnumerateObject())
            {
                // A repeated key keeps its last value.
                prefabConfigs[property.Name] = property.Value;
            }
        }

        JsonElement scenes;
        if (root.TryGetProperty("scenes", out scenes))
        {
            foreach (JsonProperty property in scenes.EnumerateObject())
            {
                sceneConfigs[property.Name] = property.Value;
            }
        }
    }

    private static string FindViewFile()
    {
        // Empty entries are skipped, and the first directory holding the file wins.
        string[] dirs = new string[]
        {
            AppContext.BaseDirectory,
            Path.GetDirectoryName(typeof(UIView).Assembly.Location),
        };
        for (int i = 0; i < dirs.Length; i++)
        {
            if (string.IsNullOrEmpty(dirs[i]))
            {
                continue;
            }
            string file = Path.Combine(dirs[i], ViewFile);
            if (File.Exists(file))
            {
                return file;
            }
        }
        return null;
    }

    /// <summary>
    /// 按物体在界面中的路径与名字整形（物体刚创建时）
    /// </summary>
    public static void Shape(GameObject go)
    {
        Load();
        List<GameObject> path = null;
        for (int i = 0; i < widgetShapes.Count; i++)
        {
            WidgetShape shape = widgetShapes[i];
            // Here a one-segment key matches only the object's name; type names are matched by the
            // other Shape overload.
            if (shape.keySegments.Length == 1)
            {
                if (go.name == shape.key)
                {
                    Apply(go, shape);
                }
                continue;
            }
            if (path == null)
            {
                // The parent chain is built once, on the first multi-segment key.
                path = PathOf(go);
            }
            // For example, a GridRoot under SignPanel under Canvas has the path [Canvas,
            // SignPanel, GridRoot]; the key "SignPanel/GridRoot" compares its two segments with
            // the last two entries and applies.
            if (EndsWith(path, shape.keySegments))
            {
                Apply(go, shape);
            }
        }
    }

    /// <summary>
    /// 按将要放在物体上的控件脚本类型（及其基类）整形
    /// </summary>
    public static void Shape(GameObject go, Type type)
    {
        Load();
        // 基类在前，派生类的设置覆盖基类
        List<string> names = new List<string>();
        // Walks from the type up to, but not including, MonoBehaviour or Component; with B
        // deriving from A and A from MonoBehaviour, names become [A, B].
        for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
        {
            names.Insert(0, TypeName(t));
        }
        for (int n = 0; n < names.Count; n++)
        {
            for (int i = 0; i < widgetShapes.Count; i++)
            {
                // Only one-segment keys take part, matched against the class name without its
                // generic suffix.
                if (widgetShapes[i].keySegments.Length == 1 && widgetShapes[i].key == names[n])
                {
                    Apply(go, widgetShapes[i]);
                }
            }
        }
    }

    /// <summary>
    /// 程序集载入时登记：引擎替身造出的每个空白预制都由视图文件填上内容
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void RegisterPrefabContent()
    {
        // Runs when this module is loaded and hands the two hooks to EngineHost.
        EngineHost.prefabContent = DressPrefab;
        EngineHost.sceneContent = BuildScene;
    }

    /// <summary>
    /// 场景载入时：按视图文件 "scenes" 为该场景给出的根物体（名字 -> 组件及字段值）放入场景
    /// </summary>
    public static void BuildScene(string sceneName)
    {
        Load();
        JsonElement roots;
        // A null or unlisted scene name adds nothing; each listed root becomes a new top-level
        // object.
        if (sceneName != null && sceneConfigs.TryGetValue(sceneName, out roots))
        {
            foreach (JsonProperty root in roots.EnumerateObject())
            {
                // 场景物体的字段在 Awake 之前就位（如 Unity 载入场景时）：先不激活，配置后再激活
                GameObject go = new GameObject(root.Name);
                go.SetActive(false);
                SetConfigs(go, root.Value);
                go.SetActive(true);
            }
        }
    }

    /// <summary>
    /// 给加载出的占位预制加上视图文件为该资源路径给出的序列化组件
    /// </summary>
    public static void DressPrefab(string path, GameObject prefab)
    {
        Load();
        JsonElement configs;
        // A null prefab or path, or a path without an entry, leaves the prefab untouched.
        if (prefab != null && path != null && prefabConfigs.TryGetValue(path, out configs))
        {
            SetConfigs(prefab, configs);
        }
    }

    private static void Apply(GameObject go, WidgetShape shape)
    {
        GameObjectInventory inventory = go.GetComponent<GameObjectInventory>();
        // A missing GameObjectInventory is added, since it records applied keys, child counts and
        // slot holders.
        if (inventory == null)
        {
            inventory = go.AddComponent<GameObjectInventory>();
        }
        // Each key applies at most once per object, so repeated Shape calls, or a type key matched
        // again, change nothing.
        if (inventory.appliedShapes.Contains(shape.key))
        {
            return;
        }
        inventory.appliedShapes.Add(shape.key);

        // Names take priority over count; with neither, count is -1 and no children are touched.
        int count = shape.names != null ? shape.names.Length : shape.count;
        if (count >= 0)
        {
            if (shape.names != null)
            {
                inventory.shapeNames = shape.names;
            }
            // Kept at the largest count applied, so a later, smaller shape doesn't shrink it.
            inventory.shapeCount = Math.Max(inventory.shapeCount, count);
            for (int i = 0; i < count; i++)
            {
                // For "count": 3 the children are "0", "1" and "2", each found or made through
                // CreateChild.
                string childName = shape.names != null ? shape.names[i] : i.ToString();
                Transform child = go.transform.Find(childName);
                GameObject childObj = child != null ? child.gameObject : inventory.CreateChild(childName);
                if (shape.components != null)
                {
                    for (int j = 0; j < shape.components.Length; j++)
                    {
                        Type componentType = FindType(shape.components[j]);
                        // Unknown component names are skipped silently here, and a component
                        // already present isn't added twice.
                        if (componentType != null && childObj.GetComponent(componentType) == null)
                        {
                            childObj.AddComponent(componentType);
                        }
                    }
                }
            }
        }
        if (shape.configs.ValueKind == JsonValueKind.Object)
        {
            SetConfigs(go, shape.configs);
        }
        if (shape.under.ValueKind == JsonValueKind.Object)
        {
            inventory.slotHolders = inventory.slotHolders ?? new Dictionary<string, string>();
            foreach (JsonProperty holder in shape.under.EnumerateObject())
            {
                foreach (string slot in ReadStrings(holder.Value))
                {
                    // For {"Holder": ["a", "b"]}, both a and b map to Holder; a slot listed under
                    // two holders keeps the last one.
                    inventory.slotHolders[slot] = holder.Name;
                }
            }
        }
        if (shape.inactive)
        {
            // Hidden last, after the children and configs are in place.
            go.SetActive(false);
        }
    }

    private static void SetConfigs(GameObject go, JsonElement configs)
    {
        foreach (JsonProperty config in configs.EnumerateObject())
        {
            // "children": 子物体名 -> 其上的组件及字段值（代码按名字查找的子物体）
            // "position": 物体的世界坐标
            if (config.Name == "position")
            {
                go.transform.position = (Vector3)ReadValue(config.Value, typeof(Vector3), go);
                continue;
            }
            if (config.Name == "children")
            {
                foreach (JsonProperty child in config.Value.EnumerateObject())
                {
                    Transform existing = go.transform.Find(child.Name);
                    GameObject childObj = existing != null ? existing.gameObject : new GameObject(child.Name);
                    // Setting the parent without keeping the world position leaves a new child's
                    // local transform as made; an existing child is reparented to the same place.
                    childObj.transform.SetParent(go.transform, false);
                    SetConfigs(childObj, child.Value);
                }
                continue;
            }
            // Any other key names a component class, resolved as Assembly.GetType does, so
            // namespaced types need their full name.
            Type componentType = FindType(config.Name);
            if (componentType == null)
            {
                Debug.LogError("UIView: unknown component " + config.Name);
                continue;
            }
            Component component = go.GetComponent(componentType);
            if (component == null)
            {
                component = go.AddComponent(componentType);
            }
            foreach (JsonProperty value in config.Value.EnumerateObject())
            {
                // A public or non-public instance field wins; otherwise a public instance property
                // with a setter is used.
                FieldInfo field = componentType.GetField(value.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                PropertyInfo property = field == null ? componentType.GetProperty(value.Name, BindingFlags.Public | BindingFlags.Instance) : null;
                if (field == null && (property == null || !property.CanWrite))
                {
                    Debug.LogError("UIView: unknown field " + config.Name + "." + value.Name);
                    continue;
                }
                // A field type that ReadValue doesn't handle throws NotSupportedException and ends
                // this call.
                if (field != null) field.SetValue(component, ReadValue(value.Value, field.FieldType, go));
                else property.SetValue(component, ReadValue(value.Value, property.PropertyType, go));
            }
            // a widget script placed on a window's widget starts with the window, as a prefab's own scripts do
            Chiji.Gameplay.UI.UIComponent widget = component as Chiji.Gameplay.UI.UIComponent;
            // Initialize runs each time SetConfigs configures a UIComponent that has a UIWindow on
            // itself or among its parents.
            Chiji.Gameplay.UI.UIWindow window = widget != null ? go.GetComponentInParent<Chiji.Gameplay.UI.UIWindow>() : null;
            if (window != null)
            {
                widget.Initialize(window);
            }
        }
    }

    private static object ReadValue(JsonElement value, Type type, GameObject owner)
    {
        // 引用本物体下的子物体（".." 为上一级）：值为路径（没有则创建），组件字段取该物体上的组件
        if (type == typeof(Transform)) return ChildAt(owner, value.GetString()).transform;
        if (type == typeof(GameObject)) return ChildAt(owner, value.GetString());
        if (typeof(Component).IsAssignableFrom(type))
        {
            GameObject target = ChildAt(owner, value.GetString());
            // An existing component on the target is reused; otherwise one is added.
            return target.GetComponent(type) ?? target.AddComponent(type);
        }
        // Only Transform and GameObject arrays are read, and each element is a path read the same
        // way.
        if (type == typeof(Transform[]) || type == typeof(GameObject[]))
        {
            Array refs = Array.CreateInstance(type.GetElementType(), value.GetArrayLength());
            for (int i = 0; i < refs.Length; i++)
            {
                refs.SetValue(ReadValue(value[i], type.GetElementType(), owner), i);
            }
            return refs;
        }
        if (type == typeof(bool)) return value.GetBoolean();
        if (type == typeof(int)) return value.GetInt32();
        // A LayerMask is read from its integer mask value.
        if (type == typeof(LayerMask)) return (LayerMask)value.GetInt32();
        if (type == typeof(float)) return value.GetSingle();
        if (type == typeof(string)) return value.GetString();
        if (type == typeof(string[])) return ReadStrings(value);
        // Enum.Parse needs the member's exact name, for example "E_HERO".
        if (type.IsEnum) return Enum.Parse(type, value.GetString());
        if (type == typeof(Vector2)) return new Vector2(value[0].GetSingle(), value[1].GetSingle());
        // Vectors are JSON arrays; for example, "position": [1, 0, 2] gives (1, 0, 2).
        if (type == typeof(Vector3)) return new Vector3(value[0].GetSingle(), value[1].GetSingle(), value[2].GetSingle());
        throw new NotSupportedException("UIView: field type " + type);
    }

    /// <summary>
    /// Walks a slash-separated path from the owner and creates missing children; for owner Panel,
    /// "../Title/Text" goes to Panel's parent, then to its Title child, then to Text.
    /// </summary>
    private static GameObject ChildAt(GameObject owner, string path)
    {
        Transform parent = owner.transform;
        foreach (string name in path.Split('/'))
        {
            if (name == "..")
            {
                parent = parent.parent;
                continue;
            }
            Transform child = parent.Find(name);
            if (child == null)
            {
                child = new GameObject(name).transform;
                // Made with local placement under the current level.
                child.SetParent(parent, false);
            }
            parent = child;
        }
        return parent.gameObject;
    }

    private static string[] ReadStrings(JsonElement array)
    {
        string[] result = new string[array.GetArrayLength()];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = array[i].GetString();
        }
        return result;
    }

    private static List<GameObject> PathOf(GameObject go)
    {
        List<GameObject> path = new List<GameObject>();
        // Root first, the object itself last.
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            path.Insert(0, t.gameObject);
        }
        return path;
    }

    // 路径的末尾几段与键相符：每段是物体名，或物体上某个控件脚本的类名
    private static bool EndsWith(List<GameObject> path, string[] segments)
    {
        // A key longer than the chain can't match.
        if (segments.Length > path.Count)
        {
            return false;
        }
        // The segments line up with the last entries of the path.
        int offset = path.Count - segments.Length;
        for (int i = 0; i < segments.Length; i++)
        {
            if (!SegmentMatches(path[offset + i], segments[i]))
            {
                return false;
            }
        }
        return true;
    }

    private static bool SegmentMatches(GameObject go, string segment)
    {
        // The name is tried first; otherwise each script's class and its base classes up to
        // MonoBehaviour are compared.
        if (go.name == segment)
        {
            return true;
        }
        MonoBehaviour[] behaviours = go.GetComponents<MonoBehaviour>();
        for (int i = 0; i < behaviours.Length; i++)
        {
            // Null entries in the component list are skipped.
            for (Type t = behaviours[i] != null ? behaviours[i].GetType() : null; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                if (TypeName(t) == segment)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private static string TypeName(Type t)
    {
        string name = t.Name;
        // Generic names drop their arity suffix; for example, "List`1" becomes "List".
        int tick = name.IndexOf('`');
        return tick >= 0 ? name.Substring(0, tick) : name;
    }

    private static Type FindType(string name)
    {
        Type type;
        if (typeCache.TryGetValue(name, out type))
        {
            return type;
        }
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            // The first loaded assembly that knows the name wins.
            type = assembly.GetType(name, false);
            if (type != null)
            {
                break;
            }
        }
        // 尚未载入的被引用程序集（插件）
        AssemblyName[] references = typeof(UIView).Assembly.GetReferencedAssemblies();
        // Referenced assemblies are loaded only when no loaded assembly knew the name.
        for (int i = 0; type == null && i < references.Length; i++)
        {
            type = Assembly.Load(references[i]).GetType(name, false);
        }
        typeCache[name] = type;
        return type;
    }
}
