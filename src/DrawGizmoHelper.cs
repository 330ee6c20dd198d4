/*
 * Draws an editor gizmo at the object's position in the chosen shape and color, scaled by its
 * local scale.
 */
using UnityEngine;

public class DrawGizmoHelper : MonoBehaviour {

    public enum eType {
        kSphere,
        kCube,
        kIcon,
    }
    
    public eType Type;
    public string IconName;
    public Color Color = Color.white;

    public float Radius = 1.0f;
    public Vector3 BoxMin = new Vector3(-0.5f, -0.5f, -0.5f);
    public Vector3 BoxMax = new Vector3(0.5f, 0.5f, 0.5f);

	void OnDrawGizmos () {
        Gizmos.color = Color;
        switch(Type) {
        case eType.kSphere:
            float r = Radius;
            // Radius uses the largest local scale axis: Radius 1 with scale (2, 3, 1) draws radius
            // 3.
            float scale = Mathf.Max(transform.localScale.x,transform.localScale.y);
            scale = Mathf.Max(scale,transform.localScale.z);
            Gizmos.DrawSphere(transform.position,r*scale);
            break;

        case eType.kCube:
            // The cube is centred on the object whatever BoxMin and BoxMax are; only their
            // difference sets the size, so the default box at scale (2, 1, 1) draws 2 by 1 by 1.
            Vector3 sizeInit = BoxMax-BoxMin;
            Vector3 size = new Vector3();
            size.x = sizeInit.x*transform.localScale.x;
            size.y = sizeInit.y*transform.localScale.y;
            size.z = sizeInit.z*transform.localScale.z;
            Gizmos.DrawCube(transform.position,size);
            break;

        case eType.kIcon:
            Gizmos.DrawIcon(transform.position,IconName,true);
            break;

        default:
            break;
        }
	}
}
