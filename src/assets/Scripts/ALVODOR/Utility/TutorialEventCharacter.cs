/*
 * Decides what a tutorial prompt's on-screen character looks like and says: create reads the
 * variant, placement, dismiss behaviour and every text entry from a data dictionary, and get_text
 * later turns a stored text key into localized text. A null result from create means no character
 * should be shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialEventCharacter {
  private const string KEY_VARIANT = "variant";
  private const string KEY_TEXT = "text";
  private const string KEY_SLIDE = "slide";
  private const string KEY_POSITION = "position";
  private const string KEY_DISMISSIBLE = "dismissible";
  private const string KEY_DISMISS_DELAY = "dismiss_delay";
  private const string KEY_SPEECH_BUBBLE = "speech_bubble";
  /// <summary>
  /// Holds each data entry whose key starts with "text", such as "text" or "text_2", keyed by that
  /// full name.
  /// </summary>
  private Dictionary<string, string> m_text_keys = new Dictionary<string, string>();

  public TutorialEventCharacter() {}

  public float AutoDismissDelay { get; private set; }

  public TutorialCharacterPosition CharacterPosition { get; private set; }

  public bool IsDismissible { get; private set; }

  public bool SlideIn { get; private set; }

  public TutorialCharacterTextPosition TextPosition { get; private set; }

  public TutorialCharacterVariant Variant { get; private set; }

  /// <summary>
  /// Returns null unless a variant is present and is not None; every other key is optional.
  /// </summary>
  public static TutorialEventCharacter create(IDictionary data) {
    TutorialCharacterVariant variant;
    if (!DictHelper.try_get_enum<TutorialCharacterVariant>(data,
        KEY_VARIANT, BattleTutorial.CHARACTER_VARIANTS, out variant, false) ||
        variant == TutorialCharacterVariant.None) {
      return null;
    }

    TutorialEventCharacter character = new TutorialEventCharacter();
    character.Variant = variant;

    float dismiss_delay = 0f;
    if (DictHelper.try_get_float(data, KEY_DISMISS_DELAY, out dismiss_delay, false)) {
      character.AutoDismissDelay = dismiss_delay;
    } else {
      // -1 when no delay is given, as opposed to an explicit 0.
      character.AutoDismissDelay = -1f;
    }

    TutorialCharacterPosition pos = TutorialCharacterPosition.Left;
    if (DictHelper.try_get_enum<TutorialCharacterPosition>(data,
        KEY_POSITION, BattleTutorial.CHARACTER_POSITIONS, out pos, false)) {
      character.CharacterPosition = pos;
    } else {
      // Absent position falls back to Right, not the Left value the local starts with.
      character.CharacterPosition = TutorialCharacterPosition.Right;
    }

    bool dismissible = false;
    if (DictHelper.try_get_bool(data, KEY_DISMISSIBLE, out dismissible, false)) {
      character.IsDismissible = dismissible;
    }
    bool slide = false;
    if (DictHelper.try_get_bool(data, KEY_SLIDE, out slide, false)) {
      character.SlideIn = slide;
    }

    TutorialCharacterTextPosition text_pos = TutorialCharacterTextPosition.Left;
    if (DictHelper.try_get_enum<TutorialCharacterTextPosition>(data,
        KEY_SPEECH_BUBBLE, BattleTutorial.CHARACTER_TEXT_POSITIONS, out text_pos, false)) {
      character.TextPosition = text_pos;
    } else {
      // Absent speech bubble position falls back to Top.
      character.TextPosition = TutorialCharacterTextPosition.Top;
    }

    // Entries with non-string keys or values are skipped, so only string text keys are kept.
    foreach (DictionaryEntry entry in data) {
      string key = entry.Key as string;
      string value = entry.Value as string;
      if (key == null || value == null || !key.StartsWith(KEY_TEXT)) {
        continue;
      }
      character.m_text_keys[key] = value;
    }
    return character;
  }

  /// <summary>
  /// Looks up the exact key, so get_text_key("text_2") needs an entry named "text_2"; returns null
  /// when there is none.
  /// </summary>
  public string get_text_key(string variant = KEY_TEXT) {
    string key = null;
    if (m_text_keys.TryGetValue(variant, out key)) {
      return key;
    }
    return null;
  }

  public string get_text(string variant = KEY_TEXT) {
    string key = get_text_key(variant);
    // A missing key yields an empty string rather than null, so callers can display the result
    // directly.
    return key != null ? Localization.Get(key, false) : string.Empty;
  }
}
