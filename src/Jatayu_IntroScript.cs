/*
 * Eases the intro camera over one second to an offset from CameraTarget while smoothing its aim
 * onto that target. When destroyed, it restores the camera pose recorded in Start.
 */
using UnityEngine;

public class Jatayu_IntroScript : IntroScript {
  public Transform CameraTarget;
  public Vector3 CameraOffsetFromTarget;
  public float CameraSpeed = 1.0f;

  private Vector3 mCameraLookAtPos;

  private bool mbComputeCameraEndPos = true;
  private Vector3 mCameraEndPos;
  private Vector3 mCameraStartPos;
  private float mfTime = 0f;

  private const float kCamSmoothing = 10.0f;

  private Vector3 mCameraOriginalPos;
  private Vector3 mCameraOriginalRot;

  public override void Start()
  {
    base.Start();
    
    // ToyModel must be set, because the aim point starts at the model's position.
    mCameraLookAtPos = ToyModel.transform.position;
    mfTime = 0f;

    if (mIntroCamera != null)
    {
      mCameraOriginalPos = mIntroCamera.transform.position;
      mCameraOriginalRot = mIntroCamera.transform.localEulerAngles;
    }

  }

  public override void Update()
  {
    base.Update();

    if (mIntroCamera != null)
    {
      if (CameraTarget != null)
      {
        Vector3 pos = CameraTarget.position;

        // Start and end positions are fixed on the first frame that has both a camera and a
        // target, so a moving target changes the aim but not the end position.
        if (mbComputeCameraEndPos)
        {
          mCameraStartPos = mIntroCamera.transform.position;
          mCameraEndPos = pos + CameraOffsetFromTarget;
          mbComputeCameraEndPos = false;
        }

        mfTime += Time.unscaledDeltaTime;
        mfTime = Mathf.Clamp(mfTime, 0f, 1f);
        float t = Utils.NormalizedSineEaseInOut(mfTime);

        Vector3 camPos = Vector3.Lerp(mCameraStartPos, mCameraEndPos, t);
        mIntroCamera.transform.position = camPos;

        // Each frame the aim point moves a tenth of its gap to the target: from 5 units away it
        // moves 0.5, then 0.45, then 0.405.
        float dist = Vector3.Distance(mCameraLookAtPos, pos) / kCamSmoothing;
        mCameraLookAtPos = Vector3.MoveTowards(mCameraLookAtPos, pos, dist);

        mIntroCamera.transform.LookAt(mCameraLookAtPos);
      }
    }
  }

  private void OnDestroy()
  {
    if (mIntroCamera != null)
    {
      mIntroCamera.transform.position = mCameraOriginalPos;
      mIntroCamera.transform.localEulerAngles = mCameraOriginalRot;
    }
  }
}
