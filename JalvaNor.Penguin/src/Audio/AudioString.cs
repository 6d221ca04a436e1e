/*
 * Unity property attribute whose constructor loads FieldNames from Sounds.GetAudioFiles; Match is
 * true only for strings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Penguin.Audio {
  public class AudioString : PropertyAttribute {

    public List<string> FieldNames { get; }

    public AudioString() {
      FieldNames = Sounds.GetAudioFiles();
    }

    public override bool Match(object obj) { return obj is string; }
  }
}
