/*
 * Static helpers for a Unity game that uses NGUI. Initialize finds the UI root, its anchors and
 * their panels by name, and creates a parent object for spawned one-shot prefabs; the getters and
 * spawn helpers then read those cached fields. spawnDebris, and spawnOneShotPrefabWithParent with
 * no parent, use that parent object without a null check, so Initialize must run before them. The
 * other methods work on their own: on a GameObject subtree (material colour, alpha, layers,
 * visibility, animation, particles), on vectors and angles, on screen and NGUI coordinates, and on
 * strings and timers. There is also a set of easing functions that all take (start, change,
 * elapsed, duration). A little scratch state is shared: a dummy transform found on demand, a
 * cached emission property id, and eight corner vectors that CalcPositons fills and DrawBox reads.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using LogicSystem;

public class Utils
{
    /// <summary>
    /// Render queue numbers for materials. The first five equal Unity's built-in queue values, and
    /// a material with a higher number is drawn later.
    /// </summary>
    public static class RenderQueue
    {
        public const int Background    = 1000;
        public const int Geometry      = 2000;
        public const int AlphaTest     = 2450;
        public const int Transparent   = 3000;
        public const int Overlay       = 4000;

        /// <summary>
        /// One more than Transparent, so materials given this queue draw just after ordinary
        /// transparent ones at 3000.
        /// </summary>
        public const int MinionBaseQueue = 3001;
    }

    /// <summary>
    /// π/2 as a float. The sine easings scale progress by it so 0..1 covers a quarter turn, and
    /// angleToPointOnCircleXZ divides it by 90 to get radians per degree.
    /// </summary>
    public const float kPI_By_2 = 1.5707964f;
    /// <summary>
    /// Built from 0–255 channel values through makeColor, so blue here is (0, 0, 1, 1); every one
    /// of these colours has alpha 1.
    /// </summary>
    public static Color blue = makeColor( 0f, 0f, 255f );
    public static Color darkRed = makeColor( 178f, 0f, 0f );
    public static Color lightRed = makeColor( 255f, 105f, 105f );
    public static Color purple = makeColor( 128f, 0f, 128f );
    public static Color darkPurple = makeColor( 85f, 26f, 139f );
    public static Color lightPurple = makeColor( 191f, 62f, 255f );
    public static Color pink = makeColor( 255f, 192f, 203f );
    public static Color deepPink = makeColor( 255f, 20f, 147f );

    /// <summary>
    /// Cached shader property id for _EmissionColor. The value 0 means it has not been looked up
    /// yet, and setMaterialEmissiveColor fills it on first use.
    /// </summary>
    public static int sEmissiveShaderColorID = 0;

    /// <summary>
    /// Suffix that Unity adds to the names of instantiated copies. findChildRecurse strips it, so
    /// "Panel(Clone)" still matches a search for "Panel".
    /// </summary>
    public static string _UnityPostfix = "(Clone)";
    /// <summary>
    /// UI references filled by Initialize. They stay null when the scene has no "UI Root (2D)"
    /// object, and the getters below hand them out as they are.
    /// </summary>
    private static Camera mNGUICamera = null;
    private static GameObject mUIRootGO = null;
    private static UIRoot mUIRoot = null;
    private static GameObject mMainUIGO = null;
    private static GameObject mModalDialogueGO = null;
    private static GameObject mCenterAnchorGO = null;
    private static GameObject mBottomLeftAnchorGO = null;
    private static GameObject mBottomRightAnchorGO = null;
    private static GameObject mTopLeftAnchorGO = null;
    private static GameObject mTopRightAnchorGO = null;
    private static UIPanel mCenterAnchorPanel = null;
    private static UIPanel mBottomLeftAnchorPanel = null;
    private static UIPanel mBottomRightAnchorPanel = null;
    private static UIPanel mTopLeftAnchorPanel = null;
    private static UIPanel mTopRightAnchorPanel = null;
    /// <summary>
    /// Parent for spawned one-shot prefabs and debris, created by Initialize. Each call to
    /// Initialize creates a new one, and this field keeps only the latest.
    /// </summary>
    private static GameObject mOneShotPrefabRoot = null;
    /// <summary>
    /// Found or created on demand by GetTransformTemp and reused by every later call.
    /// </summary>
    private static GameObject mTransformDummyGO = null;

	/////////////////////////////////////////////
	/// Initialization
    /////////////////////////////////////////////
    public static void Initialize()
    {
        // The lookup is by exact object name. If the root is missing, every UI field keeps its
        // earlier value and only the one-shot root below is created.
        mUIRootGO = GameObject.Find( "UI Root (2D)" );
        if ( (mUIRootGO != null) )
        {
            mUIRoot = mUIRootGO.GetComponent<UIRoot>();

            // findChildRecurse searches depth first from the root, so the first object with each
            // name, in child order, is the one cached.
            mMainUIGO = Utils.findChildRecurse( mUIRootGO, "_MainUI" );
            mModalDialogueGO = Utils.findChildRecurse( mUIRootGO, "_ModalDialogueUI" );

            mCenterAnchorGO = Utils.findChildRecurse( mUIRootGO, "_CenterAnchor" );
            mBottomLeftAnchorGO = Utils.findChildRecurse( mUIRootGO, "_BottomLeftAnchor" );
            mBottomRightAnchorGO = Utils.findChildRecurse( mUIRootGO, "_BottomRightAnchor" );
            mTopLeftAnchorGO = Utils.findChildRecurse( mUIRootGO, "_TopLeftAnchor" );
            mTopRightAnchorGO = Utils.findChildRecurse( mUIRootGO, "_TopRightAnchor" );

            // Each anchor must exist and have a descendant named "Panel". Otherwise
            // findChildRecurse returns null and the GetComponent call throws a
            // NullReferenceException.
            mCenterAnchorPanel = Utils.findChildRecurse( mCenterAnchorGO, "Panel" ).GetComponent<UIPanel>();
            mBottomLeftAnchorPanel = Utils.findChildRecurse( mBottomLeftAnchorGO, "Panel" ).GetComponent<UIPanel>();
            mBottomRightAnchorPanel = Utils.findChildRecurse( mBottomRightAnchorGO, "Panel" ).GetComponent<UIPanel>();
            mTopLeftAnchorPanel = Utils.findChildRecurse( mTopLeftAnchorGO, "Panel" ).GetComponent<UIPanel>();
            mTopRightAnchorPanel = Utils.findChildRecurse( mTopRightAnchorGO, "Panel" ).GetComponent<UIPanel>();

            // The camera is read from the _MainUI object itself, so that object must carry a
            // Camera for GetNGUICamera to return one.
            mNGUICamera = mMainUIGO.GetComponent<Camera>();
        }

        // Created even when no UI root was found, so spawning also works in scenes without UI.
        mOneShotPrefabRoot = new GameObject();
        mOneShotPrefabRoot.name = "z_OneShotPrefabRoot";
    }

	/////////////////////////////////////////////
	/// Getters / Setters
    /////////////////////////////////////////////
    public static GameObject GetOneShotPrefabRootGO()
    {
        return mOneShotPrefabRoot;
    }

    /// <summary>
    /// These getters return what Initialize cached. They return null before it runs or when the UI
    /// root was not found.
    /// </summary>
    public static Camera GetNGUICamera()
    {
        return mNGUICamera;
    }
    public static GameObject GetUIRootGO()
    {
        return mUIRootGO;
    }
    public static UIRoot GetUIRoot()
    {
        return mUIRoot;
    }
    public static GameObject GetMainUIGO()
    {
        return mMainUIGO;
    }
    public static GameObject GetModalDialogueGO()
    {
        return mModalDialogueGO;
    }
    public static GameObject GetCenterAnchorGO()
    {
        return mCenterAnchorGO;
    }
    public static GameObject GetBottomLeftAnchorGO()
    {
        return mBottomLeftAnchorGO;
    }
    public static GameObject GetBottomRightAnchorGO()
    {
        return mBottomRightAnchorGO;
    }
    public static GameObject GetTopLeftAnchorGO()
    {
        return mTopLeftAnchorGO;
    }
    public static GameObject GetTopRightAnchorGO()
    {
        return mTopRightAnchorGO;
    }
    public static UIPanel GetCenterAnchorPanel()
    {
        return mCenterAnchorPanel;
    }
    public static UIPanel GetBottomLeftAnchorPanel()
    {
        return mBottomLeftAnchorPanel;
    }
    public static UIPanel GetBottomRightAnchorPanel()
    {
        return mBottomRightAnchorPanel;
    }
    public static UIPanel GetTopLeftAnchorPanel()
    {
        return mTopLeftAnchorPanel;
    }
    public static UIPanel GetTopRightAnchorPanel()
    {
        return mTopRightAnchorPanel;
    }
    /// <summary>
    /// Sets the new depth and returns the old one so the caller can restore it later. For example,
    /// raising a panel from 3 to 10 returns 3, which can be passed back in a second call.
    /// </summary>
    public static int SetPanelDepth(UIPanel panel, int depth)
    {
        int originalDepth = panel.depth;
        panel.depth = depth;
        return originalDepth;
    }
	/////////////////////////////////////////////
	/// Atlas
    /////////////////////////////////////////////
    public static GameObject setRenderQueueForAtlas(string atlasName, int renderQueue)
    {
        // Resources.Load gives null for an unknown name, and the GetComponent call on the next
        // line would then throw. So atlasName must name a GameObject prefab inside a Resources
        // folder.
        GameObject atlasPrefab = Resources.Load(atlasName, typeof(GameObject)) as GameObject;
        UIAtlas atlas = atlasPrefab.GetComponent<UIAtlas>();
        // The queue is set on the atlas's material, so every widget drawn from this atlas follows
        // it, e.g. RenderQueue.MinionBaseQueue to draw after transparent geometry.
        if (atlas != null)
            atlas.spriteMaterial.renderQueue = renderQueue;
        else
            Debug.Log("Invalid atlas, missing UIAtlas: " + atlasName + "\n");
        // The prefab is returned whether or not it had a UIAtlas.
        return atlasPrefab;
    }

	/////////////////////////////////////////////
	/// Assert
    /////////////////////////////////////////////
    public static void Assert(bool condition)
    {
        // Passes the condition on to the two-argument overload with an empty message.
        Assert(condition, String.Empty);
    }
    public static void Assert(bool condition, string msg)
    {
        // no more asserts.
    }

	/////////////////////////////////////////////
	/// Meshes / Renderers
    /////////////////////////////////////////////
    public static Bounds getRendererBounds(GameObject obj)
    {
        // Starting from a zero-size box at the object's own position keeps that position inside
        // the result. With no active renderers the result is just that point.
        Bounds bounds = new Bounds(obj.transform.position, Vector3.zero);
        // Only renderers on active objects are collected. renderer.bounds is in world space, so
        // the result is a world-space box.
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers)
        {
            bounds.Encapsulate(renderer.bounds);
        }
        return bounds;
    }

    /// <summary>
    /// Estimates the size of an NGUI table. Each child's widget bounds are padded and scaled,
    /// merged per column and per row, and then the column widths and row heights are summed. The
    /// returned box is centred on the origin.
    /// </summary>
    public static Bounds getUITableBounds(UITable uiTable)
    {
        float width = 0.0f;
        float height = 0.0f;

        if (uiTable != null)
        {
            int columnSize = uiTable.columns;
            // With columns set, children fill rows left to right. Three children in 2 columns give
            // 3/2+1 = 2 rows. With 4 children the third row gets nothing and, being zero-size,
            // adds nothing to the height. With columns 0 all children sit in one row and each is
            // its own column.
            int numRows = columnSize > 0 ? uiTable.transform.childCount / columnSize + 1 : 1;
            int numCols = columnSize > 0 ? columnSize : uiTable.transform.childCount;
            // Each slot starts as a default Bounds, a zero-size box at the origin, so the origin
            // lies inside every row and column box that receives a child.
            Bounds[] colBounds = new Bounds[numCols];
            Bounds[] rowBounds = new Bounds[numRows];

            int col = 0;
            int row = 0;

            for (int i = 0; i < uiTable.transform.childCount; ++i)
            {
                Transform child = uiTable.transform.GetChild(i);
                Bounds colBound = NGUIMath.CalculateRelativeWidgetBounds(child);
                // Expand adds the amount to the full size, so each side grows by one padding.
                // Padding (4, 2) turns a 100x20 widget into 108x24.
                colBound.Expand(new Vector3(2*uiTable.padding.x,2*uiTable.padding.y,0));
                Vector3 localScale = child.localScale;
                // Multiplying min and max by the child's local scale gives the size the child
                // shows at inside the table.
                colBound.min = Vector3.Scale(colBound.min, localScale);
                colBound.max = Vector3.Scale(colBound.max, localScale);
                
                colBounds[col].Encapsulate(colBound);
                rowBounds[row].Encapsulate(colBound);
                // The columnSize > 0 test keeps a table with no column limit on row 0, where col
                // just grows with each child.
                if ( (++col) >= columnSize && columnSize > 0)
                {
                    col = 0;
                    row++;
                }
            }

            // Height is the sum of row heights and width the sum of column widths, so the tallest
            // item in each row and the widest in each column set the totals.
            foreach (Bounds b in rowBounds)
            {
                height += b.size.y;
            }

            foreach (Bounds b in colBounds)
            {
                width += b.size.x;
            }
        }
        
        // A null table gives a zero-size box.
        Bounds bounds = new Bounds(Vector3.zero, new Vector3(width, height, 0));
        return bounds;
    }

    /// <summary>
    /// renderer.material makes a per-renderer copy of the first material the first time it is read.
    /// So only slot 0 of each active renderer is coloured, and other objects sharing the asset keep
    /// their colour.
    /// </summary>
    public static void setMaterialColor(GameObject obj, Color color)
    {
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers)
        {
            renderer.material.color = color;
        }
    }

    /// <summary>
    /// Colours every material slot: the first through renderer.material and the rest through
    /// sharedMaterials.
    /// </summary>
    public static void setAllMaterialsColor(GameObject obj, Color color)
    {
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers)
        {
            renderer.material.color = color;
            // sharedMaterials now holds, in slot 0, the copy made just above, and the shared
            // assets in the other slots. Those assets change for every renderer that uses them.
            Material[] mats = renderer.sharedMaterials;
            foreach (Material m in mats)
            {
                m.color = color;
            }
        }
    }

    /// <summary>
    /// Sets the emission to black through setMaterialEmissiveColor, turning off any colour set
    /// there.
    /// </summary>
    public static void resetMaterialEmissiveColor(GameObject obj)
    {
        setMaterialEmissiveColor(obj, Color.black);
    }

    /// <summary>
    /// The property id is looked up once and kept in sEmissiveShaderColorID. As with
    /// setMaterialColor, only the first material slot of each active renderer gets the colour.
    /// </summary>
    public static void setMaterialEmissiveColor(GameObject obj, Color color)
    {
        if (sEmissiveShaderColorID == 0)
        {
            sEmissiveShaderColorID = Shader.PropertyToID("_EmissionColor");
        }

        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers)
        {
            renderer.material.SetColor(sEmissiveShaderColorID, color);
        }
    }

    /// <summary>
    /// Replaces each renderer's materials with new copies whose colour is the shared colour times
    /// val. Multiplying a Color scales alpha too, so val 0.5 turns (1, 0.8, 0.6, 1) into (0.5, 0.4,
    /// 0.3, 0.5).
    /// </summary>
    public static void setMaterialColorVariation(GameObject obj, float val)
    {
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers)
        {
            Material[] mats = renderer.sharedMaterials;
            Material[] newMats = new Material[mats.Length];
            int i = 0;
            foreach (Material m in mats)
            {
                newMats[i] = new Material(m);
                Color c = m.color;
                c *= val;
                newMats[i].color = c;
                ++i;
            }
            renderer.materials = newMats;
        }
    }
    
    /// <summary>
    /// An empty oldMatName replaces every slot. Otherwise only slots whose instance name matches
    /// are replaced.
    /// </summary>
    public static void swapMaterial(GameObject meshGO, string oldMatName, Material newMat)
    {
        bool bSwapAll = (oldMatName.Length > 0) ? false : true;

        // Reading renderer.materials below gives each renderer its own copies, which Unity names
        // with " (Instance)" added. So the search name carries the same suffix.
        string origMatInstanceName = oldMatName + " (Instance)";
        Renderer[] renderers = meshGO.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers)
        {
            // materials returns an array. Changes to that array only take effect once it is
            // assigned back below.
            Material[] mats = renderer.materials;
            for (int j=0; j<mats.Length; ++j)
            {
                if ( (mats[j].name == origMatInstanceName) || bSwapAll == true )
                {
                    mats[j] = newMat;
                }
            }
            renderer.materials = mats;

            // for UVAnimations specifically, UVAnimation must be reattached to material on creation.
            UVAnimation uvAnim = renderer.gameObject.GetComponent<UVAnimation>();
            if (uvAnim != null)
                uvAnim.ReattachMaterialsToAnimation();
        }
    }

    /// <summary>
    /// Colours only the slots whose instance name is matName plus " (Instance)"; inactive children
    /// are included because of the true argument. Each read of renderer.materials returns a new
    /// array holding the same instances, so writing through an index still reaches the renderer.
    /// </summary>
    public static void setRendererMaterialColor(GameObject meshGO, string matName, Color color, bool skinnedMeshOnly)
    {
        string matInstanceName = matName + " (Instance)";
        if (meshGO != null)
        {
            Renderer[] renderers;
            // With skinnedMeshOnly, mesh renderers and every other renderer type are skipped.
            if (skinnedMeshOnly)
            {
                renderers = meshGO.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            }
            else
            {
                renderers = meshGO.GetComponentsInChildren<Renderer>(true);
            }

            foreach (Renderer renderer in renderers)
            {
                for (int j=0; j<renderer.materials.Length; ++j)
                {
                    Material mat = renderer.materials[j];
                    if (mat.name == matInstanceName)
                    {
                        renderer.materials[j].color = color;
                    }
                }
           }
        }
    }

    /// <summary>
    /// Fills every slot of each renderer with the same material and keeps the slot count. That lets
    /// loadMaterialsOffRenderers restore, slot by slot, a list saved by saveMaterialsOffRenderers.
    /// </summary>
    public static void setMaterialOnAllRenderers(GameObject meshGO, Material mat, bool skinnedMeshOnly = false)
    {
        if (meshGO != null)
        {
            Renderer[] renderers;
            if (skinnedMeshOnly)
            {
                renderers = meshGO.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            }
            else
            {
                renderers = meshGO.GetComponentsInChildren<Renderer>(true);
            }

            foreach (Renderer renderer in renderers)
            {
                // Sized from the current slot count. Reading renderer.materials here also makes
                // copies of the old materials before they are replaced.
                Material[] mats = new Material[renderer.materials.Length];
                for (int j=0; j<mats.Length; ++j)
                {
                    mats[j] = mat;
                }
                renderer.materials = mats;
            }
        }
    }

    /// <summary>
    /// Records each renderer's material copies, keyed by the renderer's own GameObject and not by
    /// meshGO.
    /// </summary>
    public static void saveMaterialsOffRenderers(GameObject meshGO, Dictionary<GameObject, List<Material>> mats, bool skinnedMeshOnly = false)
    {
        if (meshGO != null)
        {
            Renderer[] renderers;
            if (skinnedMeshOnly)
            {
                renderers = meshGO.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            }
            else
            {
                renderers = meshGO.GetComponentsInChildren<Renderer>(true);
            }

            foreach (Renderer renderer in renderers)
            {
                List<Material> list = new List<Material>();
                for (int j=0; j<renderer.materials.Length; ++j)
                {
                    Material mat = renderer.materials[j];
                    list.Add(mat);
                }
                // Dictionary.Add throws when the key is already present. So the dictionary must
                // not hold these objects from an earlier save; saving twice without clearing fails
                // at the first repeated renderer.
                mats.Add(renderer.gameObject,list);
            }
        }
    }

    /// <summary>
    /// Restores only renderers whose GameObject has a saved entry; the others keep their current
    /// materials.
    /// </summary>
    public static void loadMaterialsOffRenderers(GameObject meshGO, Dictionary<GameObject, List<Material>> mats, bool skinnedMeshOnly = false)
    {
        if (meshGO != null)
        {
            Renderer[] renderers;
            if (skinnedMeshOnly)
            {
                renderers = meshGO.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            }
            else
            {
                renderers = meshGO.GetComponentsInChildren<Renderer>(true);
            }

            foreach (Renderer renderer in renderers)
            {
                if ( mats.ContainsKey(renderer.gameObject) )
                {
                    // The array takes the current slot count and reads the saved list at the same
                    // index. The saved list must have at least that many entries, or the indexer
                    // throws.
                    Material[] mats2 = new Material[renderer.materials.Length];
                    for (int j=0; j<mats2.Length; ++j)
                    {
                        Material mat = mats[renderer.gameObject][j];
                        // A null saved entry leaves that slot null in the assigned array.
                        if (mat != null)
                        {
                            mats2[j] = mat;
                        }
                    }
                    renderer.materials = mats2;
                }
            }
        }
    }

    /// <summary>
    /// Sets mainTexture on every material slot of every renderer, inactive ones included. Each
    /// renderer works on its own material copies, so the shared assets keep their texture.
    /// </summary>
    public static void setMaterialTextureOnAllRenderers(GameObject meshGO, Texture texture, bool skinnedMeshOnly)
    {
        if (meshGO != null)
        {
            Renderer[] renderers;
            if (skinnedMeshOnly)
            {
                renderers = meshGO.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            }
            else
            {
                renderers = meshGO.GetComponentsInChildren<Renderer>(true);
            }

            foreach (Renderer renderer in renderers)
            {
                for (int j=0; j<renderer.materials.Length; ++j)
                {
                    renderer.materials[j].mainTexture = texture;
                }
            }
        }
    }

	/////////////////////////////////////////////
	/// Search
    /////////////////////////////////////////////
    // Obsolete.  Use NGUITools.FindChild
    public static GameObject findChildRecurse(GameObject go, string childName)
    {
        // Wraps the Transform overload and turns a miss into a null GameObject. go itself must not
        // be null.
        Transform t = findChildRecurse(go.transform, childName);
        if (t == null)
        {
            return null;
        }
        return t.gameObject;
    }

    // Obsolete.  Use NGUITools.FindChild
    public static Transform findChildRecurse(Transform t, string childName)
    {
        // The node's own name is compared with one trailing "(Clone)" removed, so the search can
        // return t itself.
        string postFix = t.name;
        if (postFix.EndsWith(_UnityPostfix))
        {
            int index = _UnityPostfix.Length;
            postFix = postFix.Substring(0, postFix.Length - index);
        }

        if (postFix == childName)
        {
            return t;
        }

        // Transform.Find checks direct children by exact name, with no suffix stripping. A name
        // containing '/' is followed as a path.
        Transform found = t.Find(childName);
        if (found != null)
        {
            return found;
        }

        // Falls back to a depth-first walk in child order and stops at the first hit. A miss
        // returns null, because found is still null after the last child.
        for (int i=0; i<t.childCount; ++i)
        {
            Transform child = t.GetChild(i);
            found = findChildRecurse(child, childName);
            if (found != null)
            {
                break;
            }
        }

        return found;
    }

    /// <summary>
    /// The value is stored as the layer of every object in the subtree, active or not, because the
    /// walk follows transform children directly.
    /// </summary>
    public static void SetLayerRecurse(GameObject go, int layerMask)
    {
        go.layer = layerMask;

        for (int i=0; i<go.transform.childCount; ++i)
        {
            GameObject childGO = go.transform.GetChild(i).gameObject;
            SetLayerRecurse(childGO, layerMask);
        }
    }

    /// <summary>
    /// Only ParticleSystemRenderer components get the sorting layer name, and inactive children are
    /// visited too. Other renderers in the subtree keep theirs.
    /// </summary>
    public static void SetLayerParticlesRecurse(GameObject go, string sortingLayer)
    {
        ParticleSystemRenderer r = go.GetComponent<ParticleSystemRenderer>();
        if (r != null)
        {
            r.sortingLayerName = sortingLayer;
        }

        for (int i=0; i<go.transform.childCount; ++i)
        {
            GameObject childGO = go.transform.GetChild(i).gameObject;
            SetLayerParticlesRecurse(childGO, sortingLayer);
        }
    }

	/////////////////////////////////////////////
	/// Misc
    /////////////////////////////////////////////
    public static void SetScaleRecurseWithParticles(GameObject go, float sizeScale)
    {
        // Only the root's localScale is multiplied, since children inherit it through the
        // hierarchy. Particle start sizes are multiplied separately, on the root and on every
        // descendant. Factor 2 on startSize 0.5 gives 1, and a second call compounds it to 2.
        go.transform.localScale *= sizeScale;
        SetParticlesScaleRecurseInternal(go, sizeScale);
    }

    private static void SetParticlesScaleRecurseInternal(GameObject go, float sizeScale)
    {
        ParticleSystem p = go.GetComponent<ParticleSystem>();
        if (p != null)
        {
            p.startSize *= sizeScale;
        }
        for (int i=0; i<go.transform.childCount; ++i)
        {
            GameObject childGO = go.transform.GetChild(i).gameObject;
            SetParticlesScaleRecurseInternal(childGO, sizeScale);
        }
    }

    /// <summary>
    /// Turns a screen pixel position (origin at the bottom-left) into a local position measured
    /// down from the top edge and scaled by NGUI's pixel size adjustment. With a 768-pixel-high
    /// screen, adjustment 1 and input (100, 668), the result is (100, -100, 1). That fits a parent
    /// whose origin is the screen's top-left corner.
    /// </summary>
    public static void SetNGUIScreenPos(Transform uiObj, Vector3 screenPos)
    {
        float adjustment =  UIRoot.GetPixelSizeAdjustment(uiObj.gameObject);

        Vector3 localPos;
        localPos.x = ((float)screenPos.x) * adjustment;
        localPos.y = ((float)(screenPos.y) - Screen.height) * adjustment;
        // z is always 1, whatever the input z.
        localPos.z = 1f;

        uiObj.transform.localPosition = localPos;
    }

    public static void SetNGUIScreenPosFromWorldPos(Transform uiObj, Vector3 worldPos)
    {
        // The projection uses Camera.main. The screen depth it returns is dropped by
        // SetNGUIScreenPos.
        Vector3 pos = Camera.main.WorldToScreenPoint(worldPos);
        Utils.SetNGUIScreenPos(uiObj, pos);
    }

    /// <summary>
    /// Restarts every particle system under fxObj, inactive ones included. Clear drops live
    /// particles, Simulate with restart true runs each system 0.005 seconds from its start, and
    /// Play resumes it.
    /// </summary>
    public static void fixWorldSpaceParticleSystems(GameObject fxObj)
    {
        if (fxObj != null)
        {
            ParticleSystem[] systems = fxObj.GetComponentsInChildren<ParticleSystem>(true);
            if (systems != null)
            {
                foreach (ParticleSystem ps in systems)
                {
                    ps.Clear();
                    ps.transform.localPosition = ps.transform.localPosition;
                    ps.Simulate(0.005f, true);
                    ps.Play();
                }
            }
            
        }
    }

    /// <summary>
    /// A null parent puts the instance under the one-shot root. rot and pos are applied after
    /// parenting, so they are local to the chosen parent.
    /// </summary>
    public static GameObject spawnOneShotPrefabWithParent(
        GameObject prefab,
        Transform parent,
        Vector3 pos,
        Vector3 rot,
        float deathDelay)
    {
        GameObject go = (GameObject)GameObject.Instantiate(prefab);
        go.transform.parent = (parent != null) ? parent : mOneShotPrefabRoot.transform;
        go.transform.localEulerAngles = rot;
        go.transform.localPosition = pos;

        // A deathDelay of zero or less leaves the instance alive until something else destroys it.
        if (deathDelay > 0.0f)
        {
            GameObject.Destroy(go, deathDelay);
        }

        return go;
    }

    /// <summary>
    /// Instantiates at pos in world space, then moves the object under the one-shot root if that
    /// exists. Setting the parent keeps the world pose, so the placement does not change.
    /// </summary>
    public static GameObject spawnOneShotPrefab(GameObject prefab, Vector3 pos, Vector3 rot, float deathDelay)
    {
        UnityEngine.Object o = GameObject.Instantiate(prefab, pos, Quaternion.identity);
        GameObject go = o as UnityEngine.GameObject;
        // Set while the object has no parent yet, so these are world angles.
        go.transform.localEulerAngles = rot;

        if (deathDelay > 0)
        {
            GameObject.Destroy(o, deathDelay);
        }
        if (mOneShotPrefabRoot != null)
        {
            go.transform.parent = mOneShotPrefabRoot.transform;
        }            
        return (o as GameObject);
    }

    /// <summary>
    /// Spawns count copies of prefab at origin. Each gets a random size, which scales both its
    /// transform and its Rigidbody mass, and is thrown with a random impulse and a spin about world
    /// up. The prefab must have a Rigidbody.
    /// </summary>
    public static void spawnDebris(GameObject prefab,
                                    Vector3 origin,
                                    int count,
                                    float minSize,
                                    float maxSize,
                                    float minForce,
                                    float maxForce,
                                    float yMinForce,
                                    float yMaxForce,
                                    Vector3 impactDir,
                                    float deathDelay,
                                     Vector3 emitterHalfSize)
    {
        // A direction shorter than 0.1 counts as not given. Each piece then gets its own random
        // horizontal direction, because this flag stays false when impactDir is overwritten below.
        bool bSpecifiedImpactDir = impactDir.sqrMagnitude > 0.01f;
        for (int i=0; i<count; ++i)
        {
            float size = UnityEngine.Random.Range(minSize, maxSize);
            GameObject osp = UnityEngine.Object.Instantiate(prefab, origin, Quaternion.identity) as GameObject;
            osp.transform.localScale = osp.transform.localScale * size;

            Rigidbody rigidBody = osp.GetComponent<Rigidbody>();
            rigidBody.mass *= size;

            if (!bSpecifiedImpactDir)
            {
                impactDir.x = UnityEngine.Random.Range(-1f,1f);
                impactDir.y = 0f;
                impactDir.z = UnityEngine.Random.Range(-1f,1f);
                impactDir.Normalize();
            }
            Vector3 direction = impactDir;
            float force = UnityEngine.Random.Range(minForce, maxForce);
            // Only the horizontal part of the direction is kept; y is replaced outright. With
            // impactDir (1, 0, 0), force 5 and a y draw of 0.5, the impulse is (5, 2.5, 0).
            direction.y = UnityEngine.Random.Range(yMinForce, yMaxForce);
            direction *= force;
            rigidBody.AddForce(direction, ForceMode.Impulse);

            // The torque uses the same force value about world up, so pieces thrown harder also
            // spin harder.
            rigidBody.AddTorque( Vector3.up * force );

            // Each piece is destroyed deathDelay seconds later and sits under the one-shot root
            // until then.
            GameObject.Destroy(osp, deathDelay);
            osp.transform.parent = mOneShotPrefabRoot.transform;
        }
    }

	// taken from LogicCore.cs
    public static bool hasFreeSlot(Transform slotHolder)
    {
        // An object with no SlotController reports no free slot.
        SlotController slotScript = slotHolder.GetComponent<SlotController>();
        if (slotScript != null)
        {
            return slotScript.hasFreeSlot();
        }
        return false;
    }

	// Dear non-coder, do not touch this function.
	// If you do, then you will be forced to feel unimaginable pain and humiliation.
	// But hey, if you really really need to....
    public static int reserveSlotInTransform(Transform requestingT, Transform slotHolder)
    {
        // Returns -1 when slotHolder has no SlotController. Otherwise the returned index is the
        // one to pass back later to releaseSlotInTransform, with the same requesting transform.
        SlotController slotScript = slotHolder.GetComponent<SlotController>();
        if (slotScript != null)
        {
            return slotScript.reserveFreeSlot(requestingT);
        }
        return -1;
    }

	// taken from LogicCore::unBind
    public static void releaseSlotInTransform(Transform requestingT, Transform slotHolder, int slotIx)
    {
        // Does nothing when slotHolder has no SlotController.
        SlotController slotScript = slotHolder.GetComponent<SlotController>();
        if (slotScript != null)
        {
            slotScript.releaseSlot(requestingT, slotIx);
        }
    }

	/////////////////////////////////////////////
	/// Position / Vector manipulations
    /////////////////////////////////////////////
    public static Vector3 jitterVector(Vector3 v, float xnoise, float ynoise, float znoise)
    {
        // Each axis moves by its own uniform draw in [-noise, noise]. Noise (1, 0, 2) on (5, 5, 5)
        // gives x in 4..6, y exactly 5 and z in 3..7.
        Vector3 newV = v;
        newV.x += UnityEngine.Random.Range(-xnoise, xnoise);
        newV.y += UnityEngine.Random.Range(-ynoise, ynoise);
        newV.z += UnityEngine.Random.Range(-znoise, znoise);
        return newV;
    }

	/////////////////////////////////////////////
	/// Visibility
    /////////////////////////////////////////////
    public static void setVisibility(GameObject obj, bool bVisible)
    {
        // Renderers on inactive objects are included, so hidden children keep the new setting when
        // they are activated. The objects themselves stay active or inactive as they were.
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer renderer in renderers)
        {
            renderer.enabled = bVisible;
        }
    }

    public static void setVisibilityOfMeshes(GameObject obj, bool bVisible)
    {
        // Only MeshRenderer components change; skinned meshes, particles and other renderers keep
        // their state.
        MeshRenderer[] renderers = obj.GetComponentsInChildren<MeshRenderer>(true);
        foreach (MeshRenderer renderer in renderers)
        {
            renderer.enabled = bVisible;
        }
    }

	/////////////////////////////////////////////
	/// Misc
    /////////////////////////////////////////////
    // Don't trust returned Transform to stay from call to call
	// This is a temporary transform to be used to calculate stuff inline.
    public static Transform GetTransformTemp()
    {
        // Looks the object up by name first, so one already in the scene is reused instead of
        // adding another.
        if (mTransformDummyGO == null)
        {
            mTransformDummyGO = GameObject.Find("_mTransformDummyGO");
            if (mTransformDummyGO == null)
            {
                mTransformDummyGO = new GameObject();
                mTransformDummyGO.name = "_mTransformDummyGO";
            }
        }
        // Reset to identity on every call, which wipes whatever an earlier caller set. The same
        // Transform comes back each time.
        mTransformDummyGO.transform.localPosition = Vector3.zero;
        mTransformDummyGO.transform.localEulerAngles = Vector3.zero;
        mTransformDummyGO.transform.localScale = Vector3.one;

        mTransformDummyGO.transform.up = Vector3.up;
        mTransformDummyGO.transform.forward   = Vector3.forward;
        mTransformDummyGO.transform.right = Vector3.right;

        return mTransformDummyGO.transform;
    }

    /// <summary>
    /// Projects q onto the infinite line through p1 and p2 by taking away the part of p1→q that
    /// lies across the line. When p1 equals p2 this divides by zero, so the endpoints must differ.
    /// </summary>
    public static Vector3 closestPointOnLine(Vector3 p1, Vector3 p2, Vector3 q, bool clampOnLine)
    {
        // Edge p1-p2, point q
        Vector3 e1 = p2 - p1;
        Vector3 e2 = q - p1;
        float p2Sqr = e1.sqrMagnitude;

        // Get dot product of e1, e2
        float valDp = Vector3.Dot(e2, e1);
        // subVector is the part of e2 across the line, so taking it from q leaves the foot of the
        // perpendicular. For p1 (0,0,0), p2 (2,0,0) and q (3,1,0): dot 6, length² 4, subVector
        // (0,1,0), result (3,0,0).
        Vector3 subVector = e2 - e1 * (valDp/p2Sqr);
        Vector3 returnVector = q - subVector;

        if ( clampOnLine == true )
        {
            // Check if the X component is outside of the points
            float returnSqr = (returnVector - p1).sqrMagnitude;
            // A foot farther from p1 than the segment length lies past p2, so (3,0,0) in the
            // example becomes p2. A foot farther from p2 than the length lies before p1 and
            // becomes p1.
            if ( returnSqr > p2Sqr )
            {
                returnVector = p2;
            }
            else
            {
                float p2OutsideSqr = (returnVector - p2).sqrMagnitude;
                if ( p2OutsideSqr > p2Sqr )
                {
                    returnVector = p1;
                }
            }
        }

        return returnVector;
    }

    public static float closestPointOnLineWeight(Vector3 p1, Vector3 p2, Vector3 q, bool clampOnLine)
    {
        float returnVal = 0.0f;

        Vector3 p1p2 = p2 - p1;
        Vector3 p1q = q - p1;

        // This is the projection of q onto the segment as a fraction of the segment length.
        // For p1 (0,0,0), p2 (2,0,0) and q (1,1,0) it gives 0.5. Points before p1 give a
        // negative value, so both clamps can change it.
        returnVal = Vector3.Dot(p1q, p1p2) / p1p2.sqrMagnitude;
        // Clamping keeps the fraction in 0..1, the range between p1 and p2. A zero-length segment
        // divides by zero here as well.
        if ( clampOnLine == true )
        {
            returnVal = Mathf.Min(returnVal, 1.0f);
            returnVal = Mathf.Max(returnVal, 0.0f);
        }

        return returnVal;
    }

    /// <summary>
    /// Only r2's min and max corners are tested. Both rectangles are axis aligned, so if r1 holds
    /// both corners it holds all of r2. Edges count as Rect.Contains counts them.
    /// </summary>
    public static bool rectContains(Rect r1, Rect r2)
    {
        Vector2 topLeft = Vector2.zero;
        Vector2 bottomRight = Vector2.zero;

        topLeft.Set(r2.xMin, r2.yMin);
        bottomRight.Set(r2.xMax, r2.yMax);
        if ( r1.Contains(topLeft) && r1.Contains(bottomRight) )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Builds a PNG path under Application.persistentDataPath from a timestamp in seconds and the
    /// two numbers. Two calls in the same second give the same path, so the later file replaces the
    /// earlier one.
    /// </summary>
    public static string ScreenShotName(int width, int height)
    {
        return string.Format("{0}/screenshot_{1}x{2}_{3}.png",                         
                         Application.persistentDataPath, 
                         System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"),
                         width, height );
    }

    /// <summary>
    /// Activates cam, moves it to pos facing lookAt, captures the image, then restores its position
    /// and rotation and deactivates it. cam ends inactive even if it was active before.
    /// </summary>
    public static string TakeScreenShotAtPos(Camera cam, Vector3 pos, Vector3 lookAt, int width, int height)
    {
        cam.gameObject.SetActive(true);
        Vector3 origPos = cam.transform.position;
        Quaternion origRot = cam.transform.rotation;

        cam.transform.position = pos;
        cam.transform.LookAt(lookAt);
        string cameraImage = TakeScreenShot(cam, 1f,1f, width, height);

        cam.transform.position = origPos;
        cam.transform.rotation = origRot;
        cam.gameObject.SetActive(false);

        return cameraImage;
    }

    /// <summary>
    /// Uses Screen.currentResolution, the display's mode, rather than Screen.width and
    /// Screen.height.
    /// </summary>
    public static string TakeScreenShotFullScreen(Camera camera)
    {
        return TakeScreenShot(
            camera, 
            1f, 1f, 
            Screen.currentResolution.width,
            Screen.currentResolution.height );
    }

    /// <summary>
    /// Renders camera into an off-screen texture of resWidth x resHeight, copies it to a CPU
    /// texture, writes it as a PNG and returns the path. cameraWidth and cameraHeight are viewport
    /// fractions, where 1 and 1 cover the whole target.
    /// </summary>
    public static string TakeScreenShot(Camera camera, float cameraWidth, float cameraHeight, int resWidth, int resHeight)
    {
        float origRectW = camera.rect.width;
        float origRectH = camera.rect.height;
        bool origPersp = camera.orthographic;

        // Only the width and height of the rect are saved. The restore at the end also puts the
        // origin at 0,0.
        camera.rect = new Rect( 0f, 0f, cameraWidth, cameraHeight );

        // force
        camera.orthographic = false;
        float camRectWidth = camera.rect.width * Screen.currentResolution.width;
        float camRectHeight = camera.rect.height * Screen.currentResolution.height;

        string fileName = ScreenShotName( resWidth, resHeight);

        // 24 is the depth buffer size in bits, which the camera uses to sort geometry while
        // rendering into the texture.
        RenderTexture rt = new RenderTexture(resWidth, resHeight, 24);
        camera.targetTexture = rt;
        // RGB24 has no alpha channel, so the saved PNG is opaque.
        Texture2D screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
        camera.Render();
        // ReadPixels copies from RenderTexture.active, so the render texture must be active at
        // this point. It is reset to null afterwards so later rendering goes to the screen again.
        RenderTexture.active = rt;
        screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
        camera.targetTexture = null;
        RenderTexture.active = null; 
        GameObject.Destroy(rt);
        byte[] bytes = screenShot.EncodeToPNG();
        System.IO.File.WriteAllBytes(fileName, bytes);

        // Restores the rect size and the projection, then renders the main camera once more.
        camera.rect = new Rect( 0f, 0f, origRectW, origRectH );
        camera.orthographic = origPersp;
        Camera.main.Render();

        return fileName;
    }

    /// <summary>
    /// Sets the scale to objectScale times the object's distance from camPos times a ratio taken
    /// from the camera. The ratio is the screen y of a far-plane point over that of a near-plane
    /// point, divided by farClipPlane. The scale grows linearly with distance, so doubling the
    /// distance doubles it.
    /// </summary>
    public static void setInversePerspectiveScale(Transform transform, Camera cam, Vector3 camPos, Vector3 objectScale)
    {
        // The near point is measured from camPos and the far point from the camera's own position.
        // The two agree when camPos is the camera position.
        Vector3 nearPlane = camPos;
        nearPlane += cam.transform.forward * cam.nearClipPlane;
        Vector3 farPlane = cam.transform.position;
        farPlane += cam.transform.forward * cam.farClipPlane;

        Vector3 nearPlanePos = cam.WorldToScreenPoint(nearPlane);
        Vector3 farPlanePos = cam.WorldToScreenPoint(farPlane);

        float ratio = farPlanePos.y / nearPlanePos.y / cam.farClipPlane;
        float distToObj = Vector3.Distance(camPos, transform.position);
        float affectScale = distToObj * ratio;
        Vector3 newScale = objectScale * affectScale;

        transform.localScale = newScale;
    }

    /// <summary>
    /// Channels are given in 0–255 and divided by 255, and alpha is always 1. makeColor(255, 105,
    /// 105) gives about (1, 0.41, 0.41, 1).
    /// </summary>
    public static Color makeColor(float r, float g, float b)
    {
        return new Color( (r/255.0f), (g/255.0f), (b/255.0f), 1.0f);
    }

    /// <summary>
    /// Puts the same value on all three channels; makeGray(128) gives about (0.5, 0.5, 0.5, 1).
    /// </summary>
    public static Color makeGray(float c)
    {
        return makeColor(c,c,c);
    }

    #region Tweening

    /// <summary>
    /// Each easing function maps elapsed time t in 0..duration to a value moving from startVal to
    /// startVal + delta. Back easing overshoots using s = 1.70158: here the value first dips below
    /// startVal, so with delta 10 at the halfway point it is about -0.88, before it rises to the
    /// end.
    /// </summary>
    public static float BackEaseIn(float startVal, float delta, float t, float duration)
    {
        float s = 1.70158f;
        return delta * (t /= duration) * t * ((s + 1) * t - s) + startVal;
    }
    
    /// <summary>
    /// Mirror of BackEaseIn: t is shifted to -1..0, so the value rises past startVal + delta before
    /// settling on it.
    /// </summary>
    public static float BackEaseOut (float startVal, float delta, float t, float duration) {
        float s = 1.70158f;
        return delta * ((t = t / duration - 1) * t * ((s + 1) * t + s) + 1) + startVal;
    }
    
    /// <summary>
    /// t is rescaled to 0..2. The first half eases in and the second eases out, each covering half
    /// of delta. Whichever half runs, s is multiplied by 1.525 once, giving a stronger overshoot
    /// than the plain Back curves.
    /// </summary>
    public static float BackEaseInOut(float startVal, float delta, float t, float duration) {
        float s = 1.70158f;
        if ((t /= duration / 2) < 1) return delta / 2 * (t * t * (((s *= (1.525f)) + 1) * t - s)) + startVal;
        // postFix and t both hold the shifted time, which runs -1..0 over the second half.
        float postFix = t -= 2;
        return delta / 2 * (postFix * t * (((s *= (1.525f)) + 1) * t + s) + 2) + startVal;
    }

    /// <summary>
    /// Plays bounce-out backwards and flips it: the remaining time, duration - t, is passed in and
    /// the result is subtracted from delta.
    /// </summary>
    public static float BounceEaseIn(float startVal, float delta, float t, float duration)
    {
        return delta - BounceEaseOut(0f, delta, duration - t, duration) + startVal;
    }

    /// <summary>
    /// Four parabolic arcs over fixed fractions of the duration: [0, 1/2.75), [1/2.75, 2/2.75),
    /// [2/2.75, 2.5/2.75) and the rest. 7.5625 is 2.75 squared, so the first arc reaches the full
    /// delta at t = duration/2.75. Each later arc dips less, to 0.75, 0.9375 and 0.984375 of delta.
    /// At t = duration the last arc gives 0.015625 + 0.984375 = 1.
    /// </summary>
    public static float BounceEaseOut(float startVal, float delta, float t, float duration)
    {
        if ((t /= duration) < (1.0f / 2.75f)) {
            return delta * (7.5625f * t * t) + startVal;
        } else if (t < (2.0f / 2.75f)) {
            // f and t both hold the time measured from the middle of the arc, where the arc is at
            // its lowest.
            float f = (t -= (1.5f / 2.75f));
            return delta * (7.5625f * f * t + .75f) + startVal;
        } else if (t < (2.5f / 2.75)) {
            float f = (t -= (2.25f / 2.75f));
            return delta * (7.5625f * f * t + .9375f) + startVal;
        } else {
            float f = (t -= (2.625f / 2.75f));
            return delta * (7.5625f * f * t + .984375f) + startVal;
        }
    }

    /// <summary>
    /// Each half runs its bounce over the whole duration with t doubled, then halves the result.
    /// The second half adds delta/2 so it starts where the first one ended.
    /// </summary>
    public static float BounceEaseInOut(float startVal, float delta, float t, float duration)
    {
        if (t < duration / 2)
        {
            return BounceEaseIn(0, delta, t * 2, duration) * 0.5f + startVal;
        }
        else
        {
            return BounceEaseOut(0, delta, t * 2 - duration, duration) * 0.5f + delta * 0.5f + startVal;
        }
    }

    /// <summary>
    /// Quarter-circle curve. A t past duration makes the square root's argument negative and the
    /// result NaN, so t must stay in 0..duration.
    /// </summary>
    public static float CircEaseIn(float startVal, float delta, float t, float duration)
    {
        return -delta * (Mathf.Sqrt(1 - (t /= duration) * t) - 1) + startVal;
    }

    /// <summary>
    /// t becomes progress minus one (-1..0), giving the quarter circle mirrored: a fast start and a
    /// flat finish. The same range limit holds.
    /// </summary>
    public static float CircEaseOut(float startVal, float delta, float t, float duration)
    {
        return delta * Mathf.Sqrt(1 - (t = t / duration - 1) * t) + startVal;
    }

    /// <summary>
    /// The first half draws the in-curve up to delta/2, and the second half draws the out-curve
    /// from there.
    /// </summary>
    public static float CircEaseInOut(float startVal, float delta, float t, float duration)
    {
        if ((t /= duration / 2) < 1)
            return -delta / 2 * (Mathf.Sqrt(1 - t * t) - 1) + startVal;
        return delta / 2 * (Mathf.Sqrt(1 - (t -= 2) * t) + 1) + startVal;
    }

    /// <summary>
    /// Start 0, change 1 and duration 1, so the input is the progress and the output a fraction;
    /// 0.5 gives about 0.29.
    /// </summary>
    public static float NormalizedSineEaseIn (float t) {
        return SineEaseIn(0, 1, t, 1);
    }

    /// <summary>
    /// 0.5 gives about 0.71.
    /// </summary>
    public static float NormalizedSineEaseOut (float t) {
        return SineEaseOut(0, 1, t, 1);
    }  
    
    /// <summary>
    /// 0.5 gives exactly 0.5, the middle of the half cosine.
    /// </summary>
    public static float NormalizedSineEaseInOut (float t) {
        return SineEaseInOut(0, 1, t, 1);
    }

    /// <summary>
    /// One minus the cosine of a quarter turn of progress: a flat start and a steep finish at
    /// startVal + delta.
    /// </summary>
    public static float SineEaseIn (float startVal, float delta, float t, float duration) {
        float _Cos = Mathf.Cos(t / duration * kPI_By_2);
        return -delta * _Cos + delta + startVal;
    }
    
    /// <summary>
    /// Sine of a quarter turn of progress: a steep start and a flat finish.
    /// </summary>
    public static float SineEaseOut (float startVal, float delta, float t, float duration) {
        float _Sin = Mathf.Sin(t / duration * (kPI_By_2));
        return delta * _Sin + startVal;
    }

    /// <summary>
    /// Half a cosine wave over the whole duration, rescaled to run from startVal to startVal +
    /// delta.
    /// </summary>
    public static float SineEaseInOut (float startVal, float delta, float t, float duration) {
        float _Cos = Mathf.Cos(Mathf.PI * t / duration);
        return -delta / 2 * (_Cos - 1) + startVal;
    }
    
    /// <summary>
    /// Cubic: 5 of 10 seconds with delta 10 gives 10 × 0.125 = 1.25.
    /// </summary>
    public static float CubicEaseIn (float startVal, float delta, float t, float duration) {
        return delta * (t /= duration) * t * t + startVal;
    }
    
    /// <summary>
    /// t becomes progress minus one (-1..0); halfway gives 10 × (-0.125 + 1) = 8.75 for delta 10.
    /// </summary>
    public static float CubicEaseOut (float startVal, float delta, float t, float duration) {
        return delta * ((t = t / duration - 1) * t * t + 1) + startVal;
    }
    
    /// <summary>
    /// Each half covers delta/2; the second half shifts t into -1..0 so it mirrors the first.
    /// </summary>
    public static float CubicEaseInOut (float startVal, float delta, float t, float duration) {
        if ((t /= duration / 2) < 1) return delta / 2 * t * t * t + startVal;
        return delta / 2 * ((t -= 2) * t * t + 2) + startVal;
    }

    /// <summary>
    /// Returns the exact endpoints at t equal to 0 and to duration. In between, the value
    /// oscillates with period 0.3 × duration and an amplitude of delta × 2^(10 × (progress - 1)),
    /// which grows toward the end.
    /// </summary>
    public static float ElasticEaseIn (float startVal, float delta, float t, float duration) {
        if (t == 0) return startVal;  if ((t = t / duration) == 1) return startVal + delta;  
        float p = duration * .3f;  float s = delta;  float a = p / 4;  
        // t is shifted to -1..0 before the power is taken and stays shifted for the sine on the
        // next line.
        float postFix = s * Mathf.Pow(2, 10 * (t -= 1)); // this is a fix, again, with post-increment operators
        return -(postFix * Mathf.Sin((t * duration - a) * (2 * Mathf.PI) / p)) + startVal;
    }
    
    /// <summary>
    /// Mirror of ElasticEaseIn: the oscillation fades as 2^(-10 × progress) around startVal +
    /// delta.
    /// </summary>
    public static float ElasticEaseOut (float startVal, float delta, float t, float duration) {
        if (t == 0) return startVal;  if ((t = t / duration) == 1) return startVal + delta;  
        float p = duration * .3f;  float s = delta;  float a = p / 4;  
        return (s * Mathf.Pow(2, -10 * t) * Mathf.Sin((t * duration - a) * (2 * Mathf.PI) / p) + delta + startVal);
    }
    
    /// <summary>
    /// Progress is rescaled to 0..2 and the period is 0.45 × duration. Each half covers half of
    /// delta; the second half adds delta so it oscillates around startVal + delta.
    /// </summary>
    public static float ElasticEaseInOut (float startVal, float delta, float t, float duration) {
        if (t == 0) return startVal;  if ((t = t / (duration / 2)) == 2) return startVal + delta;  
        float p = duration * (.3f * 1.5f);  float s = delta;  float a = p / 4;  
        float postFix = 0f;
        if (t < 1) {
            postFix = s * Mathf.Pow(2, 10 * (t -= 1)); // postIncrement is evil
            return -.5f * (postFix * Mathf.Sin((t * duration - a) * (2 * Mathf.PI) / p)) + startVal;
        }
        postFix = s * Mathf.Pow(2, -10 * (t -= 1)); // postIncrement is evil
        return postFix * Mathf.Sin((t * duration - a) * (2 * Mathf.PI) / p) * .5f + delta + startVal;
    }
    
    /// <summary>
    /// At t = 0 the formula gives 2^-10, about 0.001 of delta, so that case is returned as startVal
    /// exactly.
    /// </summary>
    public static float ExpoEaseIn (float startVal, float delta, float t, float duration) {
        return t == 0 ? startVal : delta * Mathf.Pow(2, 10 * (t/duration - 1)) + startVal;
    }

    /// <summary>
    /// At t = duration the formula gives 1 - 2^-10 of delta, so the end is returned exactly
    /// instead.
    /// </summary>
    public static float ExpoEaseOut (float startVal, float delta, float t, float duration) {
        return t == duration ? startVal + delta : delta * (-Mathf.Pow(2, -10 * t / duration) + 1) + startVal;
    }
    
    /// <summary>
    /// Both ends are returned exactly. In the second half, --t shifts the rescaled progress from
    /// 1..2 to 0..1.
    /// </summary>
    public static float ExpoEaseInOut (float startVal, float delta, float t, float duration) {
        if (t == 0) return startVal;  if (t == duration) return startVal + delta;
        if ((t /= duration / 2) < 1) return delta / 2 * Mathf.Pow(2, 10 * (t - 1)) + startVal;
        return delta / 2 * (-Mathf.Pow(2, -10 * --t) + 2) + startVal;
    }

    /// <summary>
    /// All four linear variants compute the same straight line: 3 of 10 seconds with delta 20 gives
    /// startVal + 6.
    /// </summary>
    public static float LinearEaseNone (float startVal, float delta, float t, float duration) {
        return delta * t / duration + startVal;
    }
    
    public static float LinearEaseIn (float startVal, float delta, float t, float duration) {
        return delta * t / duration + startVal;
    }
    
    public static float LinearEaseOut (float startVal, float delta, float t, float duration) {
        return delta * t / duration + startVal;
    }
    
    public static float LinearEaseInOut (float startVal, float delta, float t, float duration) {
        return delta * t / duration + startVal;
    }

    /// <summary>
    /// Quadratic: 5 of 10 seconds with delta 10 gives 2.5.
    /// </summary>
    public static float QuadEaseIn (float startVal, float delta, float t, float duration) {
        return delta * (t /= duration) * t + startVal;
    }
    
    /// <summary>
    /// Progress p gives delta × p × (2 - p); halfway that is 7.5 for delta 10.
    /// </summary>
    public static float QuadEaseOut (float startVal, float delta, float t, float duration) {
        return -delta * (t /= duration) * (t - 2) + startVal;
    }
    
    public static float QuadEaseInOut (float startVal, float delta, float t, float duration) {
        if ((t /= duration / 2) < 1) return delta / 2 * (t * t) + startVal;
        // postFix and t both hold progress minus one, which runs 0..1 over the second half. At the
        // end, (1 - 2) × 1 - 1 = -2, which gives the full delta.
        float postFix = t = t-1; // due to diff behaviors of post(t--) and pre-increment(--t) operators in flash/as3 and java
        return -delta / 2 * ((t - 2) * postFix - 1) + startVal;
    }

    /// <summary>
    /// Quart and Quint follow the Cubic pattern with fourth and fifth powers. Halfway, QuartEaseIn
    /// gives delta/16 and QuintEaseIn delta/32.
    /// </summary>
    public static float QuartEaseIn(float startVal, float delta, float t, float duration) {
        return delta * (t /= duration) * t * t * t + startVal;
    }
    
    public static float QuartEaseOut (float startVal, float delta, float t, float duration) {
        return -delta * ((t = t / duration - 1) * t * t * t - 1) + startVal;
    }
    
    public static float QuartEaseInOut (float startVal, float delta, float t, float duration) {
        if ((t /= duration / 2) < 1) return delta / 2 * t * t * t * t + startVal;
        return -delta / 2 * ((t -= 2) * t * t * t - 2) + startVal;
    }

    public static float QuintEaseIn (float startVal, float delta, float t, float duration) {
        return delta * (t /= duration) * t * t * t * t + startVal;
    }
    
    public static float QuintEaseOut (float startVal, float delta, float t, float duration) {
        return delta * ((t = t / duration - 1) * t * t * t * t + 1) + startVal;
    }
    
    public static float QuintEaseInOut (float startVal, float delta, float t, float duration) {
        if ((t /= duration / 2) < 1) return delta / 2 * t * t * t * t * t + startVal;
        return delta / 2 * ((t -= 2) * t * t * t * t + 2) + startVal;
    }
    #endregion
    
    /// <summary>
    /// Quadratic Bezier; t = 0.5 weights the three points 0.25, 0.5 and 0.25. A t outside 0..1
    /// carries on along the curve instead of being clamped.
    /// </summary>
    public static Vector3 Bezier2 (Vector3 Start, Vector3 Control, Vector3 End, float t ) {
        return (1-t) * (1-t) * Start + 2*t*(1-t) * Control + t*t* End;
    }

    /// <summary>
    /// Cubic Bezier in nested form. At t = 0 it gives Start, and at t = 1 the coefficients sum to
    /// End.
    /// </summary>
    public static Vector3 Bezier3 (Vector3 Start, Vector3 Control1, Vector3 Control2, Vector3 End, float t ) {
        return (((-Start + 3 * (Control1 - Control2) + End) * t + (3 * (Start + Control2) - 6 * Control1)) * t + 3 * (Control1 - Start)) * t + Start;
    }

	/// <summary>
	/// Joins the elapsed milliseconds and a hash of the device identifier as
	/// "&lt;ms&gt;:&lt;hash&gt;". The millisecond part can contain a fraction. Calls on one device
	/// that read the same clock value return the same string.
	/// </summary>
	public static string generateGuid()
    {
        // while it won't be as unique as system.guid.generate, this should do the job.
		uint deviceId = (uint)Animator.StringToHash(SystemInfo.deviceUniqueIdentifier);
		
        // Elapsed time comes from local DateTime.Now measured against a fixed epoch, so a clock or
        // time zone change shifts it. The hash was cast to uint so the text has no minus sign.
        DateTime startDateTime = new DateTime(1970, 1, 1);
        DateTime nowDateTime = DateTime.Now;
        double timeElapsed = (nowDateTime - startDateTime).TotalMilliseconds;
        string guid = timeElapsed.ToString() + ":" + deviceId.ToString();

		return guid;
	}

    /// <summary>
    /// Under an hour it shows minutes:seconds, so 125 gives "02:05"; from an hour up it shows
    /// hours:minutes, so 3725 gives "01:02". TimeSpan.Hours is only the hour within a day, so 90000
    /// seconds (one day and one hour) shows "01:00".
    /// </summary>
    public static string GetTimerString(int seconds)
    {
        TimeSpan t = TimeSpan.FromSeconds( seconds );

        string answer;
        if ( seconds < 3600.0f )
        {
            answer = string.Format("{0:D2}:{1:D2}", 
                    t.Minutes, t.Seconds);
        }
        else
        {
            answer = string.Format("{0:D2}:{1:D2}", 
                    t.Hours, t.Minutes);
        }
        return answer;
    }

    /// <summary>
    /// Sets alpha on UILabel and UISprite components across an active subtree. An inactive object
    /// stops the walk for its whole subtree. An object in excludeList keeps its own alpha, but its
    /// children are still visited. excludeList must not be null.
    /// </summary>
    public static void SetNGUIAlphaRecurse(GameObject go, float a, List<GameObject> excludeList)
    {
        if(go.activeInHierarchy) 
        {
            if (!excludeList.Contains(go))
            {
                UILabel lab = go.GetComponent<UILabel>();
                if (lab != null)
                {
                    lab.alpha = a;
                }

                UISprite sprite = go.GetComponent<UISprite>();
                if (sprite != null)
                {
                    sprite.alpha = a;
                }
            }

            for (int i=0; i<go.transform.childCount; ++i)
            {
                Transform t = go.transform.GetChild(i);
                
                SetNGUIAlphaRecurse(t.gameObject, a, excludeList);
            }
        }
    }

    public static string GetHumanReadableTimerText(float timeSeconds)
    {
        string answer = string.Empty;
        TimeSpan t = TimeSpan.FromSeconds( timeSeconds );

        // Each unit is shown only when the total reaches at least one of it. 90 s gives "1 min 30
        // s " and exactly 60 s gives "1 min 0 s ". Output keeps a trailing space, and negative input
        // gives an empty string.
        if ( t.TotalSeconds >= 60.0 )
        {
            // Each unit shows its component, not its total, and lower units still print once a
            // higher one passes. 86400 seconds gives "1 day 0 hour 0 min 0 s ". Plural forms
            // appear only above 1.
            if ( t.TotalDays >= 1.0 )
            {
                if ( t.Days > 1 )
                {
                    answer += string.Format("{0} days ", t.Days );
                }
                else
                {
                    answer += string.Format("{0} day ", t.Days );
                }
            }

            if ( t.TotalHours >= 1.0 )
            {
                if ( t.Hours > 1 )
                {
                    answer += string.Format("{0} hours ", t.Hours);
                }
                else
                {
                    answer += string.Format("{0} hour ", t.Hours);
                }
            }

            if ( t.TotalMinutes >= 1.0 )
            {
                if ( t.Minutes > 1 )
                {
                    answer += string.Format("{0} mins ", t.Minutes );
                }
                else
                {
                    answer += string.Format("{0} min ", t.Minutes );
                }
            }
        }
        // Seconds are added for any total that is not negative, so under a minute the text is
        // seconds only: 45 gives "45 s ".
        if ( t.TotalSeconds >= 0.0 )
        {
            answer += string.Format("{0} s ", t.Seconds );
        }

        return answer;
    }

    /// <summary>
    /// True only when both arguments exist, go has a Collider and that collider's world box touches
    /// the camera frustum. An object with no Collider counts as outside.
    /// </summary>
    public static bool isWithinCameraFrustum(Camera cam, GameObject go)
    {
        if ( (cam != null) && (go != null) )
        {
            Plane[] planes = GeometryUtility.CalculateFrustumPlanes(cam);
            Collider c = go.GetComponent<Collider>();
            if (c != null)
            {
                Bounds b = c.bounds;
                if (GeometryUtility.TestPlanesAABB(planes, b))
                {
                    // within shape
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Signed distance from go's position plus offset to one frustum plane. CalculateFrustumPlanes
    /// orders the planes left, right, bottom, top, near, far, so planeIx 4 is the near plane. An
    /// index at or past the array length returns 0.
    /// </summary>
    public static float distanceFromObjectToCameraPlane(Camera cam, int planeIx, GameObject go, Vector3 offset)
    {
        float answer = 0;
        Plane[] cameraPlanes = GeometryUtility.CalculateFrustumPlanes(cam);
        Vector3 position = go.transform.position + offset;
        if (planeIx < cameraPlanes.Length)
        {
            answer = cameraPlanes[planeIx].GetDistanceToPoint(position);
        }

        return answer;
    }

    /// <summary>
    /// Plane 0 is the left side of the frustum and plane 1 the right. The offset moves the measured
    /// point, not the object.
    /// </summary>
    public static void distanceFromObjectToCameraLeftRightPlanes(Camera cam, GameObject go, Vector3 offset, out float leftDist, out float rightDist)
    {
        Plane[] cameraPlanes = GeometryUtility.CalculateFrustumPlanes(cam);
        Vector3 position = go.transform.position + offset;
        leftDist = cameraPlanes[0].GetDistanceToPoint(position);
        rightDist = cameraPlanes[1].GetDistanceToPoint(position);
    }

    /// <summary>
    /// Same as the method above but for a bare point. pos is a struct copy, so adding the offset
    /// does not change the caller's vector.
    /// </summary>
    public static void distanceFromPointToCameraPlane(Camera cam, Vector3 pos, Vector3 offset, out float leftDist, out float rightDist)
    {
        Plane[] cameraPlanes = GeometryUtility.CalculateFrustumPlanes(cam);
        pos += offset;
        leftDist = cameraPlanes[0].GetDistanceToPoint(pos);
        rightDist = cameraPlanes[1].GetDistanceToPoint(pos);
    }

    // p1 + 0.5 * (p2 - p1)
    public static Vector3 midpoint(Vector3 p1, Vector3 p2)
    {
        Vector3 answer = (p1+p2) * 0.5f;
        return answer;
    }

    /// <summary>
    /// Unit vector from one point toward the other. Equal points give the zero vector, as Normalize
    /// does for a near-zero vector.
    /// </summary>
    public static Vector3 direction(Vector3 from, Vector3 to)
    {
        Vector3 answer = to - from;
        answer.Normalize();
        return answer;
    }

    public static float distanceSquared(Vector3 a, Vector3 b)
    {
        return (a-b).sqrMagnitude;
    }

    /// <summary>
    /// Horizontal distance only: (0,5,0) and (3,0,4) are 5 apart here, though their full distance
    /// is larger.
    /// </summary>
    public static float distanceSquaredXZ(Vector3 a, Vector3 b)
    {
        Vector3 v = a-b;
        v.y = 0f;
        return v.sqrMagnitude;
    }

    public static float distanceXZ(Vector3 a, Vector3 b)
    {
        Vector3 v = a-b;
        v.y = 0f;
        return v.magnitude;
    }

    /// <summary>
    /// Compares against a squared radius: radius 3 is passed as 9, and a target exactly 3 away
    /// counts as within.
    /// </summary>
    public static bool targetWithinRadiusSquared(Vector3 source, Vector3 target, float radiusSq)
    {
        return distanceSquared(source, target) <= radiusSq;
    }

    /// <summary>
    /// Each call, Slerp moves the fraction Time.deltaTime × speed of the remaining turn, clamped to
    /// 1. Speed 8 at 60 frames a second turns about 13 percent of the way per frame.
    /// </summary>
    public static void faceTargetPosMaintainXZ(Transform transform, Vector3 target, float speed)
    {
        Quaternion rotation = Quaternion.LookRotation(target - transform.position, Vector3.up);
        // save off current rotation about XZ and apply to new one
        // assuming that the mesh is the same as our homebrewed forward
        // which is not always true.
        Quaternion tmp = transform.localRotation;
        rotation.x = tmp.x;
        rotation.z = tmp.z;
        transform.localRotation = Quaternion.Slerp(tmp, rotation, Time.deltaTime * speed);        
    }

    /// <summary>
    /// Turns about the vertical axis at a fixed speed of 8. Zeroing the x and z parts of the look
    /// rotation drops the pitch and keeps the yaw. This works on the world rotation.
    /// </summary>
    public static void faceTargetPos(Transform transform, Vector3 target)
    {
        Quaternion rotation = Quaternion.LookRotation(target - transform.position, Vector3.up);
        rotation.x = 0f;
        rotation.z = 0f;
        transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * 8.0f);
    }

    /// <summary>
    /// Same turn with a speed chosen by the caller. A target at the transform's own position is
    /// skipped, because LookRotation then has no direction to use.
    /// </summary>
    public static void faceTargetPos(Transform transform, Vector3 target, float speed)
    {
        Vector3 dir = (target - transform.position);
        if (dir.sqrMagnitude > 0.0f)
        {
            Quaternion rotation = Quaternion.LookRotation(target - transform.position, Vector3.up);
            rotation.x = 0f;
            rotation.z = 0f;
            transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * speed);
        }
    }
    
    /// <summary>
    /// Snaps at once instead of blending. It writes localRotation, which matches the world turn
    /// only when the parent is unrotated.
    /// </summary>
    public static void faceTargetPosImmediate(Transform transform, Vector3 target)
    {
        Vector3 dir = (target - transform.position);
        if (dir.sqrMagnitude > 0.0f)
        {
            Quaternion rotation = Quaternion.LookRotation(target - transform.position, Vector3.up);
            rotation.x = 0f;
            rotation.z = 0f;
            transform.localRotation = rotation;
        }
    }

    /// <summary>
    /// Keeps pitch as well as yaw, so the transform tilts toward targets above or below it.
    /// </summary>
    public static void faceTargetPos3d(Transform transform, Vector3 target, float speed)
    {
        Quaternion rotation = Quaternion.LookRotation(target - transform.position, Vector3.up);
        transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * speed);
    }

    /// <summary>
    /// Overload with no rotation. The default deathDelay of 0 keeps the object until something
    /// destroys it.
    /// </summary>
    public static GameObject spawnOneShotPrefab(GameObject prefab, Vector3 pos, float deathDelay = 0.0f)
    {
        return Utils.spawnOneShotPrefab( prefab, pos, Vector3.zero, deathDelay );
    }

    /// <summary>
    /// Same screen-to-NGUI mapping as SetNGUIScreenPos, applied to a sprite. The Vector2 and
    /// Vector3 overloads differ only in the input type, and the input's z is ignored.
    /// </summary>
    public static void setScreenPos(UISprite sprite, Vector2 screenPos)
    {
        float adjustment = UIRoot.GetPixelSizeAdjustment(sprite.gameObject);

        Vector3 localPos;
        localPos.x = ((float)screenPos.x) * adjustment;
        localPos.y = ((float)(screenPos.y) - Screen.height) * adjustment;
        localPos.z = 1f;

        sprite.transform.localPosition = localPos;
    }

    public static void setScreenPos(UISprite sprite, Vector3 screenPos)
    {
        float adjustment = UIRoot.GetPixelSizeAdjustment(sprite.gameObject);

        Vector3 localPos;
        localPos.x = screenPos.x * adjustment;
        localPos.y = (screenPos.y - Screen.height) * adjustment;
        localPos.z = 1f;

        sprite.transform.localPosition = localPos;
    }

    /// <summary>
    /// Same mapping as SetNGUIScreenPos, for any transform.
    /// </summary>
    public static void setScreenPos(Transform uiObj, Vector3 screenPos)
    {
        float adjustment =  UIRoot.GetPixelSizeAdjustment(uiObj.gameObject);

        Vector3 localPos;
        localPos.x = ((float)screenPos.x) * adjustment;
        localPos.y = ((float)(screenPos.y) - Screen.height) * adjustment;
        localPos.z = 1f;

        uiObj.transform.localPosition = localPos;
    }

    /// <summary>
    /// Screen centre in pixels, e.g. (512, 384) on a 1024x768 screen.
    /// </summary>
    public static Vector2 getScreenCenter()
    {
        Vector2 answer;
        answer.x = Screen.width * 0.5f;
        answer.y = Screen.height * 0.5f;

        return answer;
    }

    /// <summary>
    /// Writes alpha into every material slot of every renderer, active or not, and leaves the
    /// colour channels alone. Reading renderer.materials gives the renderer its own copies, so
    /// shared assets keep their alpha.
    /// </summary>
    public static void setObjectAlpha(GameObject go, float alpha)
    {
        if (go != null)
        {
            Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer renderer in renderers)
            {
                // OMG!!  TERRIBLE... GC
                for (int i=0; i<renderer.materials.Length; ++i)
                {
                    Color c = renderer.materials[i].color;
                    c.a = alpha;
                    renderer.materials[i].color = c;
                }
            }
        }
    }

    /// <summary>
    /// Same as setObjectAlpha, but only for MeshRenderer components.
    /// </summary>
    public static void setMeshAlpha(GameObject meshGO, float alpha)
    {
        if (meshGO != null)
        {
            MeshRenderer[] renderers = meshGO.GetComponentsInChildren<MeshRenderer>(true);
            foreach (MeshRenderer renderer in renderers)
            {
                // OMG!!  TERRIBLE... GC
                for (int i=0; i<renderer.materials.Length; ++i)
                {
                    Color c = renderer.materials[i].color;
                    c.a = alpha;
                    renderer.materials[i].color = c;
                }
            }
        }
    }

    /// <summary>
    /// Same as setObjectAlpha, but only for SkinnedMeshRenderer components.
    /// </summary>
    public static void setSkinnedMeshAlpha(GameObject meshGO, float alpha)
    {
        if (meshGO != null)
        {
            SkinnedMeshRenderer[] renderers = meshGO.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            foreach (SkinnedMeshRenderer renderer in renderers)
            {
                // OMG!!  TERRIBLE... GC
                for (int i=0; i<renderer.materials.Length; ++i)
                {
                    Color c = renderer.materials[i].color;
                    c.a = alpha;
                    renderer.materials[i].color = c;
                }
            }
        }
    }
    
    /// <summary>
    /// Plays the default clip of each legacy Animation on active objects in the subtree and reports
    /// whether any was found. Animator components are left alone.
    /// </summary>
    public static bool PlayAnimationRecurse(GameObject rootGO)
    {
        bool flag = false;
        Animation[] anims = rootGO.GetComponentsInChildren<Animation>();
        foreach (Animation anim in anims)
        {
			anim.Play();
            flag = true;
        }

        return flag;
    }
    
    // Obsolete?
    public static bool IsAnimationPlayingRecurse(GameObject rootGO)
    {
        // Legacy Animation components are checked first; if any is playing, Animators are not
        // looked at.
        Animation[] anims = rootGO.GetComponentsInChildren<Animation>();
        foreach (Animation anim in anims)
        {
            if(anim.isPlaying)
            {
                return true;
            }
        }

        Animator[] ani = rootGO.GetComponentsInChildren<Animator>();
        foreach (Animator a in ani)
        {
            // normalizedTime passes 1 after one full pass of the state, so a looping state counts
            // as playing only during its first pass. A state that is mid-transition counts as not
            // playing.
            if (a.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 && ! a.IsInTransition(0))
            {
                return true;
            }
        }

        return false;
    }

    // Obsolete?
    public static void StopAnimationRecurse(GameObject rootGO)
    {
        // Stops only legacy Animation components on active objects; Animators keep running.
        Animation[] anims = rootGO.GetComponentsInChildren<Animation>();
        foreach (Animation anim in anims)
        {
            anim.Stop();
        }
    }

    // Dude.. not really useable?
    public static void disableComponents(GameObject go)
    {
        // Pauses the agent and the animator and disables one MonoBehaviour.
        // GetComponent<MonoBehaviour> returns only the first one on go, and children are not
        // touched. enableComponents undoes exactly these steps.
        NavMeshAgent agent = go.GetComponent<NavMeshAgent>();
        if (agent != null)
        {
            agent.Stop();
        }

        Animator anim = go.GetComponent<Animator>();
        if (anim != null)
        {
            anim.speed = 0f;
        }

        MonoBehaviour mb = go.GetComponent<MonoBehaviour>();
        if (mb != null)
        {
            mb.enabled = false;
        }
    }

    public static void enableComponents(GameObject go)
    {
        NavMeshAgent agent = go.GetComponent<NavMeshAgent>();
        if (agent != null)
        {
            agent.Resume();
        }

        Animator anim = go.GetComponent<Animator>();
        if (anim != null)
        {
            // Speed goes back to 1, not to whatever it was before disableComponents.
            anim.speed = 1f;
        }

        MonoBehaviour mb = go.GetComponent<MonoBehaviour>();
        if (mb != null)
        {
            mb.enabled = true;
        }
    }

    // obsolete?  or paired with kill functions?
    public static void softKillFx(GameObject obj, float delay)
    {
        // Stops emission on go's own particle system only, then destroys the object after delay.
        // Particles already alive keep playing until then.
        if (obj != null)
        {
            ParticleSystem ps = obj.GetComponent<ParticleSystem>();
            if (ps != null)
            {
                ps.Stop();
            }
            GameObject.Destroy(obj, delay);
        }
    }

    public static void softKillFxAndInChildren(GameObject obj, float delay)
    {
        if (obj != null)
        {
            // Stops every particle system on active objects in the subtree before the delayed
            // destroy.
            ParticleSystem[] pss = obj.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem ps in pss)
            {
                ps.Stop();
            }
            GameObject.Destroy(obj, delay);
        }
    }

    /// <summary>
    /// Angle of the direction from target to source on the XZ plane: source (0,0,1) with target at
    /// the origin gives 90.
    /// </summary>
    public static float angleBetweenPointsXZ(Vector3 source, Vector3 target)
    {
        Vector3 dir = (source-target).normalized;
        return angleOfVector2D(dir.x, dir.z);
    }

    // This is not a search.  This is to solve a given x,z point determined to be
    // some direction on the XZ plane to get an angle in degrees.
    public static float angleOfVector2D(float x, float z)
    {
        // 0 degrees = 1, 0
        float AngleRadians = Mathf.Atan2(z, x);

        // Unity helpfully keeps the value, -180 to 180
        float deg = AngleRadians * 360/ (2 * Mathf.PI);
        // Negative results are shifted up by 360 to give 0..360, so (0, -1) gives 270 instead of
        // -90.
        if (deg<0)
        {
            deg +=360;
        }

        return deg;
    }

    public static Vector3 angleToPointOnCircleXZ(Vector3 center, float radius, float angleDegrees)
    {
        Vector3 answer = Vector3.zero;

        // kPI_By_2/90 is π/180, radians per degree. At 0 degrees the point is radius along +x from
        // center, and at 90 it is radius along +z, matching angleOfVector2D.
        float angleRadians = Utils.kPI_By_2/90f * angleDegrees;
        answer.x = center.x + radius * Mathf.Cos(angleRadians);
        answer.y = center.y;
        answer.z = center.z + radius * Mathf.Sin(angleRadians);

        return answer;
    }
    /// <summary>
    /// Gives a point on the circle of the given radius around center, not inside it. A random
    /// direction is flattened onto XZ and normalised again, so y stays at center.y.
    /// </summary>
    public static Vector3 randomPointAroundCenterXZ(Vector3 center, float radius)
    {
        Vector3 randomXZVect = UnityEngine.Random.onUnitSphere;
        randomXZVect.y = 0f;
        randomXZVect.Normalize();

        Vector3 answer = center + (randomXZVect * radius);

        return answer;
    }
    public static Vector3 randomPointInsideRingXZ(Vector3 center, float innerRadius, float outerRadius)
    {
        Vector3 randomXZVect = UnityEngine.Random.onUnitSphere;
        randomXZVect.y = 0f;
        randomXZVect.Normalize();

        // The radius is drawn evenly, not the area, so points fall more densely near the inner
        // edge.
        float ringRadius = UnityEngine.Random.Range(innerRadius, outerRadius);

        Vector3 answer = center + (randomXZVect * ringRadius);

        return answer;
    }
    /// <summary>
    /// Jitters pos by noise, then snaps to the nearest navmesh point within noise.magnitude on the
    /// given mask; noise (3, 0, 4) allows a 5-unit search. With no hit, the jittered point is
    /// returned even though it is off the navmesh.
    /// </summary>
    public static Vector3 randomNavigablePointNearPosition(Vector3 pos, Vector3 noise, int navMask)
    {
        float radius = noise.magnitude;

        Vector3 jitteredPostion = Utils.jitterVector(pos, noise.x, noise.y, noise.z);

        NavMeshHit nmHit;
        bool bHit = NavMesh.SamplePosition(jitteredPostion, out nmHit, radius, navMask);
        if ( bHit )
        {
            return nmHit.position;
        }

        return jitteredPostion;
    }

    /// <summary>
    /// Picks a point on go to move toward, in this order: a LogicCore focus point, then a
    /// SmashableObject custom target on go or a parent, then the collider's bounds centre pushed
    /// toward self, then go's position. A null go gives Vector3.zero.
    /// </summary>
    public static Vector3 getEnemyNavigablePos(GameObject go, Transform self)
    {
        Vector3 answer = Vector3.zero;

        if ( go != null )
        {
            Vector3 pos;
            LogicCore lc = go.GetComponent<LogicCore>();
            SmashableObject so = go.GetComponentInParent<SmashableObject>();

            if ( (lc != null) && (lc.mTargetFocusPoint != null) )
            {
                pos = lc.mTargetFocusPoint.position;
            }
            else if ( (so != null) && (so.mCustomTargetPos != null ) )
            {
                pos = so.mCustomTargetPos.position;
            }
            else
            {
                // try to get along the edge of the triggers border rather than middle
                Collider c = go.GetComponent<Collider>();
                if (c != null)
                {
                    Bounds b = c.bounds;
                    pos = b.center;
                    // The push is the smaller horizontal extent. With bounds centre (0,1,0),
                    // extents (2,1,3) and self at (10,1,0), the point moves 2 along +x to (2,1,0).
                    // Its y is then set to go's own height.
                    pos += direction(pos, self.position) * Mathf.Min(b.extents.x, b.extents.z);
                    pos.y = go.transform.position.y;
                }
                else
                {
                    pos = go.transform.position;
                }
            }

            answer = pos;
        }

        return answer;
    }

    /// <summary>
    /// Same order as getEnemyNavigablePos, but it uses the collider's bounds centre as is, height
    /// included.
    /// </summary>
    public static Vector3 getEnemyPos(GameObject go)
    {
        Vector3 answer = Vector3.zero;

        if ( go != null )
        {
            Vector3 pos;
            LogicCore lc = go.GetComponent<LogicCore>();
            SmashableObject so = go.GetComponentInParent<SmashableObject>();

            if ( (lc != null) && (lc.mTargetFocusPoint != null) )
            {
                pos = lc.mTargetFocusPoint.position;
            }
            else if ( (so != null) && (so.mCustomTargetPos != null ) )
            {
                pos = so.mCustomTargetPos.position;
            }
            else
            {
                Collider c = go.GetComponent<Collider>();
                if (c != null)
                {
                    pos = c.bounds.center;
                }
                else
                {
                    pos = go.transform.position;
                }
            }

            answer = pos;
        }

        return answer;
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the children stay in the hierarchy and
    /// childCount does not change until then. The loop visits each child once.
    /// </summary>
    public static void DeleteAllChildren(GameObject go)
    {
        if (go != null)
        {
            int numChildren = go.transform.childCount;
            for ( int i = numChildren-1; i >= 0; --i )
            {
                GameObject.Destroy( go.transform.GetChild(i).gameObject );
            }
        }
    }

    /// <summary>
    /// Upper-cases only the first character, using the current culture: "abc" gives "Abc", and null
    /// or empty gives an empty string.
    /// </summary>
    public static string UppercaseFirstLetter(string s)
    {
        // Check for empty string.
        if (string.IsNullOrEmpty(s))
        {
            return string.Empty;
        }
        // Return char and concat substring.
        return char.ToUpper(s[0]) + s.Substring(1);
    }

    /// <summary>
    /// Appends go's instance id so the same event name gives a different key for each object: "Hit"
    /// with id 1234 gives "Hit1234". An empty or null name gives an empty string. go must not be
    /// null, because the id is read first.
    /// </summary>
    public static string ConvertEventNameToLocalEventName(string eventName, GameObject go)
    {
        string localizedName = string.Empty;

        string id = go.GetInstanceID().ToString();
        if ( !string.IsNullOrEmpty(eventName) )
        {
            localizedName = eventName + id;
        }

        return localizedName;
    }

    /// <summary>
    /// Draws the twelve edges of an axis-aligned box in cyan for duration seconds. v0..v3 are the
    /// bottom corners at min.y and u0..u3 the top corners at max.y.
    /// </summary>
    public static void DrawAABounds(Bounds b, float duration)
    {
        Vector3 v0 = b.min;
        Vector3 v1 = b.min;
        Vector3 v2 = b.min;
        Vector3 v3 = b.min;

        v1.x += b.size.x;

        v2.x += b.size.x;
        v2.z += b.size.z;

        v3.z += b.size.z;

        Vector3 u0 = b.max;
        Vector3 u1 = b.max;;
        Vector3 u2 = b.max;
        Vector3 u3 = b.max;

        u1.x -= b.size.x;

        u2.x -= b.size.x;
        u2.z -= b.size.z;

        u3.z -= b.size.z;

        Debug.DrawLine(v0, v1, Color.cyan, duration);
        Debug.DrawLine(v1, v2, Color.cyan, duration);
        Debug.DrawLine(v2, v3, Color.cyan, duration);
        Debug.DrawLine(v3, v0, Color.cyan, duration);

        Debug.DrawLine(u0, u1, Color.cyan, duration);
        Debug.DrawLine(u1, u2, Color.cyan, duration);
        Debug.DrawLine(u2, u3, Color.cyan, duration);
        Debug.DrawLine(u3, u0, Color.cyan, duration);

        // Vertical edges: u2 sits above v0, u3 above v1, u0 above v2 and u1 above v3.
        Debug.DrawLine(v0, u2, Color.cyan, duration);
        Debug.DrawLine(v1, u3, Color.cyan, duration);

        Debug.DrawLine(v2, u0, Color.cyan, duration);
        Debug.DrawLine(v3, u1, Color.cyan, duration);
    }

    // OBB with rotation
    public static void DrawBoxColliderOBB(BoxCollider box, Transform t, Color c)
    {
        Transform temp = Utils.GetTransformTemp();
        temp.rotation = t.localRotation;
        // The collider's size is scaled by the transform's local scale, but its centre offset is
        // not. CalcPositons then rotates the corners, and DrawBox places them around t.position.
        Bounds bounds = new Bounds( box.center, box.size);
        bounds.size = new Vector3( bounds.size.x * t.localScale.x,
                               bounds.size.y * t.localScale.y,
                               bounds.size.z * t.localScale.z );
        CalcPositons(t, bounds);
        // This overload draws with Gizmos, which show only when called from a gizmo-drawing
        // callback. The overload with a duration uses Debug.DrawLine instead.
        DrawBox(t.position, c);
    }
    public static void DrawBoxColliderOBB(BoxCollider box, Transform t, Color c, float duration)
    {
        Transform temp = Utils.GetTransformTemp();
        temp.rotation = t.localRotation;
        Bounds bounds = new Bounds( box.center, box.size);
        bounds.size = new Vector3( bounds.size.x * t.localScale.x,
                               bounds.size.y * t.localScale.y,
                               bounds.size.z * t.localScale.z );
        CalcPositons(t, bounds);
        DrawBox(t.position, c, duration);
    }

    /// <summary>
    /// Fills the eight shared corner fields as offsets from the box centre, then rotates them by
    /// t.rotation. DrawBox reads these fields, so the two must run in that order with nothing in
    /// between that refills them.
    /// </summary>
    private static void CalcPositons(Transform t, Bounds bounds)
    {
        Quaternion rot = t.rotation;
        Vector3 center = bounds.center;
        Vector3 side = bounds.extents;

        v3FrontTopLeft     = new Vector3(center.x - side.x, center.y + side.y, center.z - side.z);
        v3FrontTopRight    = new Vector3(center.x + side.x, center.y + side.y, center.z - side.z);
        v3FrontBottomLeft  = new Vector3(center.x - side.x, center.y - side.y, center.z - side.z);
        v3FrontBottomRight = new Vector3(center.x + side.x, center.y - side.y, center.z - side.z);
        v3BackTopLeft      = new Vector3(center.x - side.x, center.y + side.y, center.z + side.z);
        v3BackTopRight     = new Vector3(center.x + side.x, center.y + side.y, center.z + side.z);
        v3BackBottomLeft   = new Vector3(center.x - side.x, center.y - side.y, center.z + side.z);
        v3BackBottomRight  = new Vector3(center.x + side.x, center.y - side.y, center.z + side.z);

        v3FrontTopLeft     = rot * v3FrontTopLeft;
        v3FrontTopRight    = rot * v3FrontTopRight;
        v3FrontBottomLeft  = rot * v3FrontBottomLeft;
        v3FrontBottomRight = rot * v3FrontBottomRight;
        v3BackTopLeft      = rot * v3BackTopLeft;
        v3BackTopRight     = rot * v3BackTopRight;
        v3BackBottomLeft   = rot * v3BackBottomLeft;
        v3BackBottomRight  = rot * v3BackBottomRight;
    }

    /// <summary>
    /// Scratch corners shared by CalcPositons and both DrawBox overloads.
    /// </summary>
    private static Vector3 v3FrontTopLeft;
    private static Vector3 v3FrontTopRight;
    private static Vector3 v3FrontBottomLeft;
    private static Vector3 v3FrontBottomRight;
    private static Vector3 v3BackTopLeft;
    private static Vector3 v3BackTopRight;
    private static Vector3 v3BackBottomLeft;
    private static Vector3 v3BackBottomRight;

    /// <summary>
    /// Draws the front face, the back face and the four edges joining them, each offset by center.
    /// </summary>
    private static void DrawBox(Vector3 center, Color c)
    {
        Gizmos.color = c;

        // Front
        Gizmos.DrawLine(center+v3FrontTopLeft, center+v3FrontTopRight);
        Gizmos.DrawLine(center+v3FrontTopRight, center+v3FrontBottomRight);
        Gizmos.DrawLine(center+v3FrontBottomRight, center+v3FrontBottomLeft);
        Gizmos.DrawLine(center+v3FrontBottomLeft, center+v3FrontTopLeft);

        // Back
        Gizmos.DrawLine(center+v3BackTopLeft, center+v3BackTopRight);
        Gizmos.DrawLine(center+v3BackTopRight, center+v3BackBottomRight);
        Gizmos.DrawLine(center+v3BackBottomRight, center+v3BackBottomLeft);
        Gizmos.DrawLine(center+v3BackBottomLeft, center+v3BackTopLeft);

        // Connection
        Gizmos.DrawLine(center+v3FrontTopLeft, center+v3BackTopLeft);
        Gizmos.DrawLine(center+v3FrontTopRight, center+v3BackTopRight);
        Gizmos.DrawLine(center+v3FrontBottomRight, center+v3BackBottomRight);
        Gizmos.DrawLine(center+v3FrontBottomLeft, center+v3BackBottomLeft);
    }
    /// <summary>
    /// The same edges drawn with Debug.DrawLine, visible for duration seconds.
    /// </summary>
    private static void DrawBox(Vector3 center, Color c, float duration)
    {
        // Front
        Debug.DrawLine(center+v3FrontTopLeft, center+v3FrontTopRight, c, duration);
        Debug.DrawLine(center+v3FrontTopRight, center+v3FrontBottomRight, c, duration);
        Debug.DrawLine(center+v3FrontBottomRight, center+v3FrontBottomLeft, c, duration);
        Debug.DrawLine(center+v3FrontBottomLeft, center+v3FrontTopLeft, c, duration);

        // Back
        Debug.DrawLine(center+v3BackTopLeft, center+v3BackTopRight, c, duration);
        Debug.DrawLine(center+v3BackTopRight, center+v3BackBottomRight, c, duration);
        Debug.DrawLine(center+v3BackBottomRight, center+v3BackBottomLeft, c, duration);
        Debug.DrawLine(center+v3BackBottomLeft, center+v3BackTopLeft, c, duration);

        // Connection
        Debug.DrawLine(center+v3FrontTopLeft, center+v3BackTopLeft, c, duration);
        Debug.DrawLine(center+v3FrontTopRight, center+v3BackTopRight, c, duration);
        Debug.DrawLine(center+v3FrontBottomRight, center+v3BackBottomRight, c, duration);
        Debug.DrawLine(center+v3FrontBottomLeft, center+v3BackBottomLeft, c, duration);
    }

    /// <summary>
    /// Spawns prefab at pos under the one-shot root with no timed destroy, sets its name and local
    /// rotation, and gives its LogicCore an invincibility time after spawning. If the object has no
    /// LogicCore it is still created, but null is returned. A null prefab returns null without
    /// spawning anything.
    /// </summary>
    public static LogicCore SpawnLogicCore(
        GameObject prefab,
        Vector3 pos,
        float invincibleDelay,
        string name,
        Vector3 eulerAngles)
    {
        Vector3 renderPos = pos;

        if (prefab != null)
        {
            GameObject go = Utils.spawnOneShotPrefab( prefab, renderPos, 0.0f );
            if (go != null)
            {
                LogicCore lc = go.GetComponent<LogicCore>();
                if (lc != null)
                {
                    lc.mfInvincibleWhenSpawnedForTime = invincibleDelay;
                }
                go.name = name;

                go.transform.localEulerAngles = eulerAngles;

                return lc;
            }
        }

        return null;
    }

    /// <summary>
    /// Squares the radius once so each check compares squared distances. The test is strict, so an
    /// enemy exactly at the radius is left out. Null entries in the tagged list are skipped.
    /// </summary>
    public static List<GameObject> GetEnemiesInRadius(Vector3 center, float radius)
    {
        List<GameObject> answer = new List<GameObject>();
        radius *= radius;

        List<GameObject> enemies = QueryManager.findInstanceByTag("Enemy");
        if (enemies!=null)
        {
            foreach (GameObject go in enemies)
            {
                if (go != null)
                {
                    float dist = Utils.distanceSquared(go.transform.position, center);
                    if ( dist < radius )
                    {
                        answer.Add(go);
                    }
                }
            }
        }

        return answer;
    }
}
