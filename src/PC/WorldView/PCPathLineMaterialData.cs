/*
 * Holds a source material for path lines and hands out two copies made on first use: a plain one
 * and one tinted with LongPathColor, so the asset's own material is not altered at runtime.
 * OnUpdate maps the names in AnimatableParameters to shader property IDs and scrolls the plain
 * copy's texture offset by the given time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VM;

namespace PC.WorldView
{
    [CreateAssetMenu(fileName = "PCPathLineMaterialData", menuName = "PC/PathLineMaterialData")]
    public class PCPathLineMaterialData : VMScriptableObject
    {
        private enum EAnimatableParameter
        {
            Unknown,
            UnlitColorMap,
            TilingAndOffset   
        }
        
        public Material Material;
        
        [field: SerializeField]
        public Color LongPathColor { get; private set; }
        
        /// <summary>
        /// Not serialized, so the instance is made again in each session on first access.
        /// </summary>
        [NonSerialized]
        private Material _RuntimeMaterial;
        public Material RuntimeMaterial
        {
            get
            {
                if (_RuntimeMaterial == null)
                {
                    _RuntimeMaterial = UnityEngine.Object.Instantiate(Material);
                }

                return _RuntimeMaterial;
            }
        }
        
        [NonSerialized]
        private Material _LongPathRuntimeMaterial;
        /// <summary>
        /// The tint is applied only when the copy is created, so a later change to LongPathColor
        /// does not reach an existing copy.
        /// </summary>
        public Material LongPathRuntimeMaterial
        {
            get
            {
                if (_LongPathRuntimeMaterial == null)
                {
                    _LongPathRuntimeMaterial = UnityEngine.Object.Instantiate(Material);
                    _LongPathRuntimeMaterial.color = LongPathColor;
                }

                return _LongPathRuntimeMaterial;
            }
        }
        
        [NonSerialized]
        private List<(string FieldName, EAnimatableParameter AnimatableParameter, int ParamID)> _AnimatableParametersIDs;

        /// <summary>
        /// Rebuilt only when the number of names changes, so renaming an entry while the count
        /// stays the same keeps the old IDs. Leading underscores are stripped before parsing, e.g.
        /// "_TilingAndOffset" maps to the _MainTex ID; a name that does not parse becomes Unknown,
        /// the enum's default, with its own property ID.
        /// </summary>
        private List<(string FieldName, EAnimatableParameter AnimatableParameter, int ParamID)> AnimatableParametersIDs
        {
            get
            {
                if (_AnimatableParametersIDs is null || _AnimatableParametersIDs.Count != AnimatableParameters.Count)
                {
                    _AnimatableParametersIDs = new List<(string FieldName, EAnimatableParameter AnimatableParameter, int ParamID)>();
                    foreach (var animatableParameterFieldName in AnimatableParameters)
                    {
                        Enum.TryParse(animatableParameterFieldName.TrimStart('_'), out EAnimatableParameter animatableParameterType);
                        if (animatableParameterType == EAnimatableParameter.TilingAndOffset)
                        {
                            _AnimatableParametersIDs.Add((animatableParameterFieldName, animatableParameterType, UnityEngine.Shader.PropertyToID("_MainTex")));
                        }
                        else
                        {
                            _AnimatableParametersIDs.Add((animatableParameterFieldName, animatableParameterType, UnityEngine.Shader.PropertyToID(animatableParameterFieldName)));
                        }
                    }
                }
                
                return _AnimatableParametersIDs;
            }
        }
        
        public List<string> AnimatableParameters = new();

        /// <summary>
        /// Runs only in play mode with a source material assigned, and only TilingAndOffset entries
        /// change anything; it writes to RuntimeMaterial and not the long-path copy.
        /// </summary>
        public void OnUpdate(float animTime)
        {
            if (!Application.isPlaying)
            {
                return;
            }
            
            if (Material)
            {
                foreach (var animatableParameter in AnimatableParametersIDs)
                {
                    switch (animatableParameter.AnimatableParameter)
                    {
                        case EAnimatableParameter.UnlitColorMap:
                        {
                            break;
                        }
                        case EAnimatableParameter.TilingAndOffset:
                        {
                            // For example, an animTime of 0.25 sets the offset to (-0.25, 0),
                            // scrolling the texture along x.
                            RuntimeMaterial.SetTextureOffset(animatableParameter.ParamID, new Vector2(-animTime, 0));
                            break;
                        }
                    }
                }
            }
        }
    }
}
