/*
 * Describes an image asset source, with its file paths, display metadata and the bubble text areas
 * laid on it, and turns the file into a Unity sprite on demand. On first read, Sprite and Texture
 * load the image from the first of these that exists: the thumbnail under the global path, the
 * source under the global path, the source under the local path. If none exists they use a blank
 * 128 by 128 texture, and in every case the result is cached as a sprite. RefreshSprite replaces
 * the cached sprite from a given texture, and Clear destroys it so the next read loads from disk
 * again. BubbleSourceData and TextArea hold percent-based text regions, and their copy
 * constructors make deep copies.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace PELVOTIX.Serialization {

    [Serializable]
    public class AssetSourceData {

        public Guid id;
        public string sourceAdress;
        public string thumbnailAdress;
        public bool isGallica;
        public string title = "";
        public string author = "";
        public string arklink = "";
        public BubbleSourceData bubbleData;

        /// <summary>
        /// Texture and Sprite share this cache. It is not serialized, so every deserialized
        /// instance starts without one and loads it on first access.
        /// </summary>
        [NonSerialized] private Sprite sprite;

        public Texture2D Texture { 
            get {
                // Once either getter has loaded the image, this returns the cached sprite's
                // texture without touching the disk.
                if ( sprite != null ) return sprite.texture;
                Texture2D tex = null;
                // A null thumbnailAdress skips this branch, but sourceAdress goes to Path.Combine
                // below without a check, and Path.Combine throws if it is null.
                if ( thumbnailAdress != null && System.IO.File.Exists( System.IO.Path.Combine( PELVOTIX.Navigation.AssetManager.instance.GlobalPath, thumbnailAdress ) ) ) {
                    tex = FileImportManager.instance.Convert( System.IO.File.ReadAllBytes( System.IO.Path.Combine( PELVOTIX.Navigation.AssetManager.instance.GlobalPath, thumbnailAdress ) ), false, true );
                } else if ( System.IO.File.Exists( System.IO.Path.Combine( PELVOTIX.Navigation.AssetManager.instance.GlobalPath, sourceAdress ) ) ) {
                    tex = FileImportManager.instance.Convert( System.IO.File.ReadAllBytes( System.IO.Path.Combine( PELVOTIX.Navigation.AssetManager.instance.GlobalPath, sourceAdress ) ), false, true );
                } else if ( System.IO.File.Exists( System.IO.Path.Combine( PELVOTIX.Navigation.AssetManager.instance.LocalPath, sourceAdress ) ) ) {
                    // Only the local-path branch varies the last Convert argument, by whether the
                    // upper-cased source address contains VIRGULE or BULLE; both global-path
                    // branches pass true.
                    tex = FileImportManager.instance.Convert( System.IO.File.ReadAllBytes( System.IO.Path.Combine( PELVOTIX.Navigation.AssetManager.instance.LocalPath, sourceAdress ) ), false, sourceAdress.ToUpper().Contains( "VIRGULE" ) || sourceAdress.ToUpper().Contains( "BULLE" ) );
                } else {
                    Debug.Log( "Texture asked but file not found" );
                    // A missing file doesn't throw: a new 128 by 128 texture is cached in its
                    // place, and later reads return it without trying the disk again until Clear.
                    tex = new Texture2D( 128, 128 );
                }
                // The sprite covers the whole texture, with its pivot at the center, 100 pixels
                // per unit, a full-rect mesh and no border.
                Sprite = Sprite.Create( tex, new Rect( 0f, 0f, tex.width, tex.height ), Vector2.one * .5f, 100f, 1u, SpriteMeshType.FullRect, Vector4.zero, true );
                return Sprite.texture;
            }
            set {
                RefreshSprite( value );
            }
        }

        public Sprite Sprite { 
            get {
                if ( sprite == null ) {
                    Texture2D tex = null;
                    if ( thumbnailAdress != null && System.IO.File.Exists( System.IO.Path.Combine( PELVOTIX.Navigation.AssetManager.instance.GlobalPath, thumbnailAdress ) ) ) {
                        tex = FileImportManager.instance.Convert( System.IO.File.ReadAllBytes( System.IO.Path.Combine( PELVOTIX.Navigation.AssetManager.instance.GlobalPath, thumbnailAdress ) ), false, true );
                    } else if ( System.IO.File.Exists( System.IO.Path.Combine( PELVOTIX.Navigation.AssetManager.instance.GlobalPath, sourceAdress ) ) ) {
                        tex = FileImportManager.instance.Convert( System.IO.File.ReadAllBytes( System.IO.Path.Combine( PELVOTIX.Navigation.AssetManager.instance.GlobalPath, sourceAdress ) ), false, true );
                    } else if ( System.IO.File.Exists( System.IO.Path.Combine( PELVOTIX.Navigation.AssetManager.instance.LocalPath, sourceAdress ) ) ) {
                        // This branch passes the negation of the VIRGULE or BULLE test, the
                        // opposite of the Texture getter. So whichever getter runs first decides
                        // how a local file is converted and cached.
                        tex = FileImportManager.instance.Convert( System.IO.File.ReadAllBytes( System.IO.Path.Combine( PELVOTIX.Navigation.AssetManager.instance.LocalPath, sourceAdress ) ), false, !(sourceAdress.ToUpper().Contains( "VIRGULE" ) || sourceAdress.ToUpper().Contains( "BULLE" )) );
                    } else {
                        Debug.Log( "Sprite asked but file not found" );
                        tex = new Texture2D( 128, 128 );
                    }
                    Sprite = Sprite.Create( tex, new Rect( 0f, 0f, tex.width, tex.height ), Vector2.one * .5f, 100f, 1u, SpriteMeshType.FullRect, Vector4.zero, true );
                } return sprite;
            }
            private set {
                sprite = value;
            }
        }

        public AssetSourceData() { } // Constructeur XmlSerializer

        /// <summary>
        /// Copies every field. Bubble data is duplicated through its copy constructor, but the
        /// cached sprite is shared, so Clear on either copy destroys the sprite the other still
        /// holds.
        /// </summary>
        public AssetSourceData(AssetSourceData data) {
            this.id = data.id;
            this.sourceAdress = data.sourceAdress;
            this.thumbnailAdress = data.thumbnailAdress;
            this.isGallica = data.isGallica;
            this.title = data.title;
            this.bubbleData = new BubbleSourceData(data.bubbleData);
            this.author = data.author;
            this.arklink = data.arklink;
            this.sprite = data.sprite;
        }

        public void RefreshSprite(Texture2D newTex) {
            // The new texture always has newTex's size, so the pixels are copied and the cached
            // sprite then uses this separate texture instead of newTex itself.
            Texture2D texture = new Texture2D(newTex.width, newTex.height);
            if ( texture != newTex ) {
                if ( newTex.width == texture.width && newTex.height == texture.height ) {
                    texture.SetPixels( newTex.GetPixels() );
                    Sprite = Sprite.Create( texture, new Rect( 0f, 0f, texture.width, texture.height ), Vector2.one * .5f, 100f, 1u, SpriteMeshType.FullRect, Vector4.zero, true );
                    // Apply uploads the copied pixels to the GPU; without it the sprite would show
                    // the texture's initial contents.
                    Sprite.texture.Apply();
                }
            }
        }

        public void Clear() {
            // Needs a cached sprite, because sprite.texture is read here. After this, the next
            // Sprite or Texture read loads the image from disk again.
            UnityEngine.Object.Destroy( sprite.texture );
            UnityEngine.Object.Destroy( sprite );
            sprite = null;
        }

    }

    [XmlRoot( "Bubble" )]
    [Serializable]
    public class BubbleSourceData {
        [XmlArray("Fields"), XmlArrayItem("Field")] public System.Collections.Generic.List<TextArea> fields;

        public BubbleSourceData() { }

        public BubbleSourceData(BubbleSourceData data) {
            // A null source or a null field list leaves fields null rather than an empty list.
            if ( data != null && data.fields != null ) {
                this.fields = new System.Collections.Generic.List<TextArea>();
                data.fields.ForEach(e => fields.Add(new TextArea(e)));
            }
        }
    }

    [Serializable]
    public class TextArea {

        /// <summary>
        /// Percentages of the asset's size. In OffsetFactor, positions map 0 to the left or top
        /// edge and 100 to the right or bottom edge.
        /// </summary>
        public float width, height, posX, posY;

        public TextArea() { }

        public TextArea(TextArea area) {
            this.width = area.width;
            this.height = area.height;
            this.posX = area.posX;
            this.posY = area.posY;
        }

        /// <summary>
        /// Turns percents into fractions: width 50 and height 20 give (0.5, 0.2).
        /// </summary>
        public Vector2 SizeFactor() => new Vector2( width / 100, height / 100 );
        /// <summary>
        /// Turns the position into an offset from the center with y pointing up: posX 75 and posY
        /// 25 give (0.25, 0.25), and posX 0 and posY 100 give (-0.5, -0.5).
        /// </summary>
        internal Vector2 OffsetFactor() => new Vector2( ( posX / 100 ) - .5f, .5f - (posY / 100) );
        public override string ToString() {
            return $"TextArea {{width: {this.width}, height: {this.height}, posX: {this.posX}, posY: {this.posY}}}";
        }
    }


}
