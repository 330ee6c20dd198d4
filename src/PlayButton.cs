/*
 * Forwards this object's click as an OnPlayButtonClicked message to an optional listener object.
 */
using UnityEngine;

public class PlayButton : MonoBehaviour {
    private GameObject mListener = null;

    private void OnClick() 
    {
        if( mListener != null ) mListener.SendMessage( "OnPlayButtonClicked" );
    }

    public void setListener( GameObject obj ) { mListener = obj; }
}
