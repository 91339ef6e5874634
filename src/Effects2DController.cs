/*
 * Draws mud and cracked-glass overlays as SWF movie clips on the in-game interface clip.
 * Initialize fetches that interface clip and reads the serialized effect list. An active MUD entry
 * binds an existing child clip, and an active GLASS entry stores the name of a clip to spawn.
 * ShowEffect raises mud alpha and adds animated drop clips, or spawns randomly placed glass clips.
 * Update fades the mud over master time, and each drop removes itself when its animation reaches
 * the "end" label, which keeps dropsCounter in step.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using pumpkin.display;
using pumpkin.swf;
using pumpkin.events;

public class Effects2DController : MonoBehaviour {
  public enum EffectType {
    NONE = -1,
    MUD = 0,
    GLASS = 1
  };

  [Serializable]
  public class EffectData {
    public bool active;
    public EffectType effectType = EffectType.NONE;
    public string movieclipName = string.Empty;
  }

  /// <summary>
  /// The trailing colon is there because clip names are appended to this path to form a symbol path
  /// inside the SWF.
  /// </summary>
  protected string SWFPath = "Flash/diablo_valley_rally.swf:";
  public List<EffectData> effectList;

  protected MovieClip inGameMC = null;

  protected List<MovieClip> flyiersList = new List<MovieClip>();

  protected MovieClip mcScreenDirt = null;

  protected float hideMudFactor = 0.35f;

  protected bool dropActive;

  /// <summary>
  /// Number of live drop clips: incremented in CreateMudDrop and decremented in StopDrops, and
  /// checked against 6 before new drops are made.
  /// </summary>
  protected int dropsCounter;

  protected MovieClip mcScreenGlass;
  protected string mcScreenGlassName = string.Empty;

  protected int currGlassNumber;
  /// <summary>
  /// OnLevelStarted overwrites this with 3, so after a level starts at most three glass clips
  /// appear until the next reset.
  /// </summary>
  protected int maxGlassNumber = 4;

  public void ShowEffect(EffectType type, float alphaFactor = -1) {
    if(type == EffectType.MUD) {
      // mcScreenDirt is set only by Initialize from an active MUD entry, so this line needs that
      // entry to exist.
      mcScreenDirt.visible = true;
      // Values below 0.5 raise the alpha by their size (the default -1, no factor given, by a
      // whole one) and add one drop, capped at six.
      if(alphaFactor < 0.5f) {
        if(mcScreenDirt.alpha < 1) {
          mcScreenDirt.alpha += Mathf.Abs(alphaFactor);
        }
        if(dropsCounter < 6) {
          CreateMudDrop((int)UnityEngine.Random.Range(0f, Screen.width), (int)UnityEngine.Random.Range(0f, Screen.height));
        }
      }

      // The limit of six is checked once before the loop. Starting from 5 live drops, three more
      // bring the count to 8. The alpha is then set to 0.5 even if it was higher.
      if(alphaFactor == 0.5f) {
        if(dropsCounter < 6) {
          for(int i = 0; i < 3; ++i) {
            CreateMudDrop((int)UnityEngine.Random.Range(0f, Screen.width), (int)UnityEngine.Random.Range(0f, Screen.height));
          }
        }
        mcScreenDirt.alpha = alphaFactor;
      }
    }

    if(type == EffectType.GLASS) {
      // An empty name means Initialize found no active GLASS entry. currGlassNumber is cleared
      // only by OnLevelStarted.
      if(mcScreenGlassName != string.Empty && currGlassNumber < maxGlassNumber) {
        ++currGlassNumber;
        mcScreenGlass = new MovieClip(SWFPath + mcScreenGlassName);
        mcScreenGlass.alpha = UnityEngine.Random.Range(0.7f, 1);
        mcScreenGlass.scaleX = mcScreenGlass.scaleY = UnityEngine.Random.Range(0.4f, 1);
        // The 40-pixel margin keeps each crack's position away from the screen edges.
        mcScreenGlass.x = UnityEngine.Random.Range( 40f, Screen.width-40f);
        mcScreenGlass.y = UnityEngine.Random.Range( 40f, Screen.height-40f);
        mcScreenGlass.rotation = UnityEngine.Random.Range(0f, 360f);
        mcScreenGlass.mouseEnabled = false;
        // The glass is inserted at child index 8 of the interface clip, the same index
        // CreateMudDrop uses.
        inGameMC.addChildAt(mcScreenGlass, 8);
      }
    }
  }

  public void CreateMudDrop(int x, int y) {
    ++dropsCounter;

    MovieClip mcDrop = new MovieClip(SWFPath + "mcDirtDropAnimClass");
    mcDrop.x = x;
    mcDrop.y = y;

    inGameMC.addChildAt(mcDrop, 8);

    mcDrop.gotoAndPlay(1);
    
    flyiersList.Add(mcDrop);
    // This frame script on the "end" label calls StopDrops, so each drop plays once and then
    // cleans itself up.
    mcDrop.addFrameScript("end", StopDrops);
  }

  public void StopDrops(CEvent evt) {
    // currentTarget is the drop clip that registered the frame script.
    MovieClip target = evt.currentTarget as MovieClip;
    target.gotoAndStop("end");
    target.visible = false;
    flyiersList.Remove(target);
    target.parent.removeChild(target);
    // Decrementing the counter frees a slot, so later ShowEffect calls can add drops again.
    --dropsCounter;
  }

  private void Update() {
    // Master-source delta time, so the fade follows TimeManager's clock rather than Unity's frame
    // time.
    float dt = TimeManager.Instance.MasterSource.DeltaTime;

    if(mcScreenDirt != null && mcScreenDirt.visible) {
      // Mud fades at 0.35 alpha per second of master time, down to none, so full mud clears in
      // about 2.9 seconds.
      mcScreenDirt.alpha = Mathf.Max(0f, mcScreenDirt.alpha - dt * hideMudFactor);
    }
  }
  private void Initialize() {

    if(inGameMC == null) {
      inGameMC = GameObject.FindGameObjectWithTag("Interface").GetComponent<RR_Interface>().InterfaceMc;
    }

    // If several active entries share a type, the last one in the list wins.
    for(int i = 0; i < effectList.Count; ++i) {
      EffectData effect = effectList[i];

      if(effect.active) {
        switch(effect.effectType) {
          case EffectType.MUD:
            // The clip is looked up by its configured name, and it stays hidden and transparent
            // until ShowEffect makes it visible.
            mcScreenDirt = inGameMC.getChildByName<MovieClip>(effect.movieclipName);
            mcScreenDirt.visible = false;
            mcScreenDirt.alpha = 0;
            break;
          case EffectType.GLASS:
            mcScreenGlassName = effect.movieclipName;
            break;
        }
      }
    }
  }

  private void OnLevelStarted() {

    // Counters are reset per level, so drops and glass from earlier levels do not count toward the
    // limits.
    dropsCounter = 0;
    currGlassNumber = 0;
    maxGlassNumber = 3;
  }
}
