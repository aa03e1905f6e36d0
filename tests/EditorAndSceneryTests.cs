/*
 * Covers components that set themselves up from inspector values or act on their own each frame:
 * wand and potion stats derived in OnValidate, the SnapNScale transform helper, the storm
 * countdown, a batch of scenery effects and the chat channel buttons. Editor callbacks are
 * triggered with SendMessage. Runtime effects are read after a number of stepped frames. Each test
 * builds only the objects its component needs, except the channel test, which uses the quiet
 * island.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class EditorAndSceneryTests : GameTest
{
    [Fact]
    public void WandStatsComeFromRarityAndType()
    {
        var wandObject = new GameObject("Wand");
        // Three children tagged Aura; the second becomes aura2, and aura2 and aura3 take their
        // start colours from aura2Color and aura3Color.
        for (int i = 0; i < 3; i++) new GameObject("Aura", typeof(ParticleSystem)) { tag = "Aura" }.transform.SetParent(wandObject.transform);
        Wand wand = wandObject.AddComponent<WandScript>().wand;
        wand.rarity = Rarity.Unique;
        wand.type = WandType.Burst;
        wand.damage = 150;
        wand.aura2Color = new Color(0, 1, 0);
        wand.aura3Color = new Color(0, 0, 1);

        // OnValidate recomputes every derived stat from rarity and type and overwrites the damage
        // of 150 set above.
        wandObject.SendMessage("OnValidate");

        // A Unique Burst clamps the requested 150 down to its maximum of 60 and casts three
        // spells.
        Assert.Equal((6f, 60f, 60f, 3), (wand.baseDamage, wand.maxDamage, wand.damage, wand.spellNum));
        Assert.Equal((40f, 40f, 40f, 50f), (wand.baseSpeed, wand.spellSpeed, wand.minSpeed, wand.maxSpeed));
        Assert.Equal(new Color(0, 0.576f, 0.725f, 1), wand.iconColor);
        Assert.Same(wandObject.transform.GetChild(1), wand.aura2);
        Assert.Equal(wand.aura2Color, wand.aura2.GetComponent<ParticleSystem>().main.startColor);
        Assert.Equal(wand.aura3Color, wand.aura3.GetComponent<ParticleSystem>().main.startColor);

        // Scatter is the Single kind: fifteen spells at one speed, damage clamped into the Common range.
        wand.rarity = Rarity.Common;
        wand.type = WandType.Scatter;
        wandObject.SendMessage("OnValidate");
        // The damage of 60 left from the Unique setup ends at 20, so a change of rarity clamps
        // again a value that was valid before.
        Assert.Equal((15, 20f, 20f, 20f), (wand.spellNum, wand.damage, wand.minSpeed, wand.maxSpeed));
    }

    [Fact]
    public void PotionStatsComeFromSizeAndAnActivePotionIsRenamed()
    {
        // Two blank materials shared by every potion made here; a Shield potion takes the one at
        // index 1 for its inside.
        var mats = new List<Material> { new Material((Shader)null), new Material((Shader)null) };
        // Makes a Half Shield potion under the given parent and runs OnValidate once.
        PotionScript Make(Transform parent)
        {
            var potionObject = new GameObject("Potion");
            potionObject.transform.SetParent(parent);
            var potion = potionObject.AddComponent<PotionScript>();
            potion.potion.size = PotionSize.Half;
            potion.potion.type = PotionType.Shield;
            potion.potionMats = mats;
            potion.inside = new GameObject("Inside").AddComponent<MeshRenderer>();
            potionObject.SendMessage("OnValidate");
            return potion;
        }

        // A Half potion with no parent gets value 50, stacks to 2, counts as Super and is renamed
        // after its size.
        PotionScript active = Make(null);
        Assert.Equal((50f, 2, Rarity.Super), (active.potion.value, active.potion.maxStackNumber, active.potion.potionRarity));
        Assert.Equal(new Color(172 / 255f, 78 / 255f, 212 / 255f, 1), active.potion.iconColor);
        Assert.Same(mats[1], active.inside.material);
        Assert.Equal("Half Potion", active.name);

        // A potion under an inactive parent keeps its own name.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        Assert.Equal("Potion", Make(prefabs.transform).name);
    }

    [Fact]
    public void SnapNScaleWritesTheTransformAndReadsItBack()
    {
        var snap = new GameObject("Snapped").AddComponent<SnapNScale>();
        (snap.xPos, snap.yPos, snap.zPos, snap.yRot, snap.xScale) = (1, 2, 3, -10, 2);
        snap.SendMessage("OnValidate");
        Assert.Equal(new Vector3(1, 2, 3), snap.transform.position);
        Assert.Equal(new Vector3(2, 1, 1), snap.transform.localScale);

        // With scaleWholeObject set, uniformScale drives all three axes and the per-axis scales
        // are ignored.
        snap.scaleWholeObject = true;
        snap.uniformScale = 3;
        snap.SendMessage("OnValidate");
        Assert.Equal(Vector3.one * 3, snap.transform.localScale);

        snap.transform.localScale = new Vector3(1, 2, 3);
        // OnDrawGizmos reads the transform back into the fields, so a y scale of 2 lands in yScale
        // and, with whole-object scaling still on, in uniformScale too.
        snap.SendMessage("OnDrawGizmos");
        Assert.Equal((350f, 2f, 2f), (Mathf.RoundToInt(snap.yRot) * 1f, snap.uniformScale, snap.yScale));
    }

    [Fact]
    public void StormTimerShowsMinutesAndSecondsInItsWaitingOrActiveColour()
    {
        var display = new GameObject("Game Manager").AddComponent<CircleTimeDisplay>();
        display.circleTimerGameplayText = new GameObject("Timer").AddComponent<TMPro.TMP_Text>();
        display.backgroundColor = new GameObject("Background").AddComponent<Image>();
        display.waitingColor = new Color(0, 1, 0);
        display.activeColor = new Color(1, 0, 0);
        // One frame for the display to start before a storm time is set.
        Frame();

        // A deadline 75.5 s ahead, less one 0.02 s frame, reads 1:15 in minutes and seconds, over
        // the waiting colour.
        display.SetNextStormTime(Time.unscaledTime + 75.5f);
        Frame();
        Assert.Equal("1:15", display.circleTimerGameplayText.text);
        Assert.Equal(display.waitingColor, display.backgroundColor.color);

        display.SetStormWaiting(false);
        // Running past the deadline stops the reading at 0:00 instead of going below zero, and the
        // background takes the active colour.
        Run(80);
        Assert.Equal("0:00", display.circleTimerGameplayText.text);
        Assert.Equal(display.activeColor, display.backgroundColor.color);
    }

    [Fact]
    public void SceneryEffectsChangeWhatTheyChangeAfterAFewFrames()
    {
        SceneManager.LoadScene(Island.SceneName);
        GameObject Make(string name, params System.Type[] types)
        {
            var g = new GameObject(name, typeof(MeshRenderer));
            g.GetComponent<MeshRenderer>().material = new Material((Shader)null);
            foreach (var type in types) g.AddComponent(type);
            return g;
        }

        Material water = Make("Water", typeof(AxeyWorksMobileDistortion)).GetComponent<MeshRenderer>().material;
        // Only the w component is set, to 2; after half a second the distortion has moved x above
        // zero and y below it.
        water.SetVector("_WaveAndDistance", new Vector4(0, 0, 0, 2));
        GameObject builder = Make("Builder Wand");
        builder.tag = "Builder Wand";
        // The randomizer gets an Image icon whose colour must change away from white.
        builder.AddComponent<BuildWandRandomizer>().display = new GameObject("Icon").AddComponent<Image>();
        GameObject llama = Make("Llama", typeof(Llama));
        var loading = new GameObject("Loading", typeof(Image), typeof(SpriteRenderer), typeof(LoadingScreenAnimation));
        loading.GetComponent<SpriteRenderer>().sprite = new Sprite();
        var beam = new GameObject("Beam", typeof(BeamProjectile));
        var meshObject = new GameObject("Mesh", typeof(MeshFilter));
        // Two vertices spanning (2, 4, 6); the bounds read below must match that span after
        // RecalculateMesh has run.
        meshObject.GetComponent<MeshFilter>().mesh = new Mesh { vertices = new[] { Vector3.zero, new Vector3(2, 4, 6) } };
        meshObject.AddComponent<RecalculateMesh>();
        var pinned = new GameObject("Pinned");
        // Pinned sits 5 units along the beam's x axis, and StayInPlace has to bring its local
        // position back to zero.
        pinned.transform.SetParent(beam.transform);
        pinned.transform.localPosition = new Vector3(5, 0, 0);
        pinned.AddComponent<StayInPlace>();
        var bounds = new GameObject("Bounds Box", typeof(BoxCollider));
        new GameObject("Wall", typeof(BoxCollider)).transform.SetParent(bounds.transform);
        // TurnOffBounds is added after the child wall exists, and it must switch off both
        // colliders.
        bounds.AddComponent<TurnOffBounds>();

        // Half a second is 25 frames of 0.02 s.
        Run(0.5f);

        Vector4 wave = water.GetVector("_WaveAndDistance");
        Assert.True(wave.x > 0 && wave.y < 0);
        Assert.NotEqual(Color.clear, builder.GetComponent<MeshRenderer>().material.GetColor("_EmissionColor"));
        Assert.NotEqual(Color.white, builder.GetComponent<BuildWandRandomizer>().display.color);
        var block = new MaterialPropertyBlock();
        llama.GetComponent<MeshRenderer>().GetPropertyBlock(block, 0);
        // The expected hue is 0.0025 times 24, that is 0.06, read from the llama's property block
        // rather than its material.
        Assert.Equal(Color.HSVToRGB(0.0025f * 24, 1, 1), block.GetColor("_Color"));
        Assert.Same(loading.GetComponent<SpriteRenderer>().sprite, loading.GetComponent<Image>().sprite);
        // Half a second in, the beam's z rotation reads 90 degrees.
        Assert.Equal(90, Mathf.RoundToInt(beam.transform.localEulerAngles.z));
        Assert.Equal(new Vector3(2, 4, 6), meshObject.GetComponent<MeshFilter>().mesh.bounds.size);
        Assert.Equal(Vector3.zero, pinned.transform.localPosition);
        Assert.False(bounds.GetComponent<BoxCollider>().enabled);
        Assert.False(bounds.transform.GetChild(0).GetComponent<BoxCollider>().enabled);
    }

    [Fact]
    public void ChannelSelectorLabelsItsButtonAndAClickShowsTheChannel()
    {
        IslandScene scene = Quiet();
        // ChannelButtons pairs each channel name with the screen point of its button; the second
        // pair is used.
        var (channel, at) = Island.ChannelButtons[1];
        Input.mousePosition = at;
        Tap(KeyCode.Mouse0);

        // The second selector's label shows the channel name, and the click makes it the chat's
        // current channel.
        Assert.Equal(channel, Object.FindObjectsOfType<ChannelSelector>()[1].GetComponentInChildren<Text>().text);
        Assert.Equal(channel, scene.chat.CurrentChannelText.text);
    }
}
