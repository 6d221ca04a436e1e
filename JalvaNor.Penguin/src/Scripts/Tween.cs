using System;
using UnityEngine;

namespace JalvaNor.Penguin.Scripts {
  /// <summary>
  /// One tween per GameObject: a new ValueTo call on the same object replaces the running one and
  /// its callbacks.
  /// </summary>
  public class Tween : MonoBehaviour {
    private Vector3 from;
    private Vector3 to;
    private float duration;
    private Action<Vector3> update;
    private Action finish;
    private float elapsedtime;
    private bool working;

    public static Vector3 ValueTo(GameObject obj, Vector3 from, Vector3 to, float duration, Action<Vector3> update = null, Action finish = null) {

      // Reuses an existing component so repeated calls do not stack Tweens.
      Tween tween = obj.GetComponent<Tween>();
      if(!tween)
        tween = obj.AddComponent<Tween>();

      //set the variables
      tween.elapsedtime = 0;
      tween.working = true;
      // Re-enables the component, since a finished tween disables itself and Update would not run
      // otherwise.
      tween.enabled = true;
      tween.from = from;
      tween.to = to;
      tween.duration = duration;
      tween.update = update;
      tween.finish = finish;

      //return a zero vector while actually managing the tweening by itself
      return Vector3.zero;
    }

    // responsible for the actual movement
    private static Vector3 QuadOut(Vector3 start, Vector3 end, float duration, float elapsedTime) {

      //if it has finished, return the destination straight away
      if(elapsedTime >= duration)
        return end;

      // calculate on the time the new position
      return (elapsedTime / duration) * ((elapsedTime / duration) - 2) * -(end - start) + start;
    }

    // update the values in every frame
    private void Update() {
      if(working) {

        // count the elapsedtime
        elapsedtime += Time.deltaTime;

        // get the result of the equation and apply the function's delegate
        Vector3 vec = QuadOut(from, to, duration, elapsedtime);
        // Called every frame, including the last one with exactly the end value, before finish
        // runs.
        update?.Invoke(vec);

        // if it has ended, deactivate the script and call the finish function in the delegate
        if(elapsedtime >= duration) {
          // State is cleared before finish runs so finish can start a new tween on the same object
          // without it being switched off afterwards.
          working = false;
          this.enabled = false;
          finish?.Invoke();
        }
      }
    }
  }
}
