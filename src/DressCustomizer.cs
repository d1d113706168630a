/*
 * Tints a dress through the customizer material of a sibling MaterialSwitcher. The colour and
 * detail-texture properties write straight into that material's shader, and MergeTextures bakes
 * the same blend on the CPU into one texture. Awake must choose the switcher first; until it does,
 * ms stays null and the setters only store their values.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using b;

[RequireComponent (typeof(MaterialSwitcher))]
public class DressCustomizer : MonoBehaviour
{
	/// <summary>
	/// Resolves to 3, the fourth enum entry, so a usable switcher needs at least four materials.
	/// </summary>
	private const int DressMaterialIndex = (int)MaterialSwitcher.EMaterial.CUSTOMIZER;
	public List<Texture2D> DetailTextures;
	private Color color0;
	private Color color1;
	private int detailTexture;
	private MaterialSwitcher ms;
	
	public Color Color0 {
		get { return color0; }
		set 
		{ 
			color0 = value; 
			SetColor("_Color",Color0);
		}
	}
	
	public Color Color1 {
		get { return color1; }
		set 
		{ 
			color1 = value; 
			SetColor("_SecColor",Color1);
		}
	}
	
	public int DetailTexture {
		get { return detailTexture; }
		set 
		{
			detailTexture = value;
			// An out-of-range index is still stored; the shader texture is left unchanged and an
			// error is logged.
			if(DetailTexture >= 0 && DetailTexture < DetailTextures.Count)
			{
				SetTexture("_MainTex",DetailTextures[DetailTexture]);
			}
			else
			{
				AppLog.Error("There is no DetailTexture with index " + DetailTexture,gameObject);
			}
		}
	}
	
	public void ApplyDetailTexture(Texture2D tex)
	{
		// Writes only to the materials below the customizer slot (indexes 0 to 2), not to the
		// customizer material itself, and needs ms to be set already.
		for(int i=0; i<DressMaterialIndex; ++i)
			ms.Materials[i].SetTexture("_MainTex",tex);
	}
	
	public void Awake()
	{
		// setup dressCustomizeMaterial
		MaterialSwitcher[] msList = gameObject.GetComponents<MaterialSwitcher>();
		List<MaterialSwitcher> switchers = new List<MaterialSwitcher>();
		if(msList != null)
			switchers.AddRange(msList.Where(delegate(MaterialSwitcher ms) { 
				return ms.Materials != null && ms.Materials.Length > DressMaterialIndex; 
			}));
		// With several candidates none is chosen, so ms stays null and the component does nothing.
		if(switchers.Count > 1)
			AppLog.Error("There is more than one MaterialSwitcher with a Customizer Material on this object!",gameObject);
		else if(switchers.Count == 1)
			ms = switchers[0];

	}
	
	public Texture2D MergeTextures()
	{
		// early exit
		if(ms == null)
			return null;
		
		Material m = ms.Materials[DressMaterialIndex];
		
		Texture2D mainTex = m.GetTexture("_MainTex") as Texture2D;
		Texture2D colorDetailTex = m.GetTexture("_ColorDetailTex") as Texture2D;
		Texture2D shirtTex = m.GetTexture("_ShirtTex") as Texture2D;
		
		if(mainTex == null || colorDetailTex == null || shirtTex == null)
		{
			AppLog.Error("Cannot Merge() textures, at least one is missing",gameObject);
			return null;
		}
		
		int w = mainTex.width;
		int h = mainTex.height;
		bool sizeMatch = w == colorDetailTex.width && w == shirtTex.width && h == colorDetailTex.height && h == shirtTex.height;
		// A size mismatch is only reported; sampling still uses the main texture's size.
		AppLog.Assert(sizeMatch,GetType().Name + ": Textures do not have the same size.");
		
		Texture2D Merged = new Texture2D(w, h, TextureFormat.ARGB32, true);
		
		for (int y = 0; y < h; y++)
		{
			for (int x = 0; x < w; x++)
			{
				Color c0 = mainTex.GetPixel(x, y);
				Color c1 = colorDetailTex.GetPixel(x, y);
				Color c2 = shirtTex.GetPixel(x, y);
				
				Color mix = new Color();
				
				// Each main-texture channel picks between the two colours: 1 gives Color0 and 0
				// gives Color1, so 0.25 with Color0.r 1 and Color1.r 0 gives 0.25.
				mix.r = c0.r * Color0.r + (1f - c0.r) * Color1.r; 
				mix.g = c0.g * Color0.g + (1f - c0.g) * Color1.g; 
				mix.b = c0.b * Color0.b + (1f - c0.b) * Color1.b; 
				
				// The detail layer and then the shirt layer are blended over by their own alpha,
				// so c1.r 1 with c1.a 0.5 turns the 0.25 above into 0.625.
				mix.r = c1.r * c1.a + mix.r * (1f - c1.a);
				mix.g = c1.g * c1.a + mix.g * (1f - c1.a);
				mix.b = c1.b * c1.a + mix.b * (1f - c1.a);
				
				mix.r = c2.r * c2.a + mix.r * (1f - c2.a);
				mix.g = c2.g * c2.a + mix.g * (1f - c2.a);
				mix.b = c2.b * c2.a + mix.b * (1f - c2.a);
				
				mix.a = c0.a;
				Merged.SetPixel(x, y, mix);
			}
		}
		
		// Builds mipmaps and drops the CPU copy, so the merged texture can't be read back with
		// GetPixel.
		Merged.Apply(true, true);
		ApplyDetailTexture(Merged);
		return Merged;
	}
	
	private void SetColor (string shaderAlias, Color c)
	{
		if (ms != null)
		{
			ms.Materials[DressMaterialIndex].SetColor(shaderAlias, c);
		}
	}
	
	private void SetTexture (string shaderAlias, Texture t)
	{
		if (ms != null)
		{
			ms.Materials[DressMaterialIndex].SetTexture(shaderAlias, t);
		}
	}
}
