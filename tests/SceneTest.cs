using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in keeps one scene, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test drives a new scene that the example builds, as typed lines.
public abstract class SceneTest {
  // The top of the view in world units: 5 less one pixel of 600.
  protected const float Top = 5 - 10f / 600;

  protected readonly Viewer viewer = new Viewer();

  protected static string TextOf(string name) {
    return GameObject.Find(name).GetComponent<Text>().text;
  }

  protected static float Alpha(string lane) {
    return GameObject.Find(lane).GetComponent<Image>().color.a;
  }

  protected static string Count(string lane) {
    return GameObject.Find(lane).GetComponentInChildren<Text>().text;
  }

  protected static string[] LitLanes() {
    return NoteLaneContainerScript.KEYS.Where(lane => Alpha(lane) == 0.9f).ToArray();
  }

  protected string Label() {
    return this.viewer.playPause.GetComponentInChildren<Text>().text;
  }

  protected float Knob() {
    return this.viewer.knob.transform.localPosition.x;
  }

  // Each charge note of the lane, as its time.
  protected IEnumerable<float> ChargeTimes(string lane) {
    return this.viewer.NotesOf(lane).Where(n => n.name.Contains("Charge"))
      .Select(n => n.localPosition.y / this.viewer.container.highSpeed);
  }
}
