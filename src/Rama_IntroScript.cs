using UnityEngine;

/// <summary>
/// Adds nothing to the base intro yet.
/// </summary>
public class Rama_IntroScript : IntroScript {

	// Update is called once per frame
  public override void Update () {
    base.Update();
	}
}
