// The tiny light-bending lens around each pulse bolt's head (GunshipMainGunFire.BoltLensShader,
// found as "HMG/BoltLensing" when none is assigned). CombineTracerFX draws it on its unit quad
// (vertices -0.5..0.5 in x and y) and sets _Ring from the look's "Lens bend". What is behind
// the quad is pulled towards its centre by _Ring, fading to no bend at the quad's edge.
Shader "HMG/BoltLensing"
{
    Properties
    {
        _Ring ("Bend", Float) = 0.32
    }
    SubShader
    {
        // After the opaque scene, so the grab holds what the lens bends.
        Tags { "Queue" = "Transparent" "RenderType" = "Transparent" "IgnoreProjector" = "True" }
        ZWrite Off
        Cull Off

        GrabPass { "_HMGBoltLensGrab" }

        Pass
        {
            CGPROGRAM
            #pragma vertex vert
            #pragma fragment frag
            #include "UnityCG.cginc"

            sampler2D _HMGBoltLensGrab;
            float _Ring;

            struct v2f
            {
                float4 pos : SV_POSITION;
                float4 grab : TEXCOORD0;
                float4 centre : TEXCOORD1;
                float2 local : TEXCOORD2;
            };

            v2f vert(appdata_base v)
            {
                v2f o;
                o.pos = UnityObjectToClipPos(v.vertex);
                o.grab = ComputeGrabScreenPos(o.pos);
                o.centre = ComputeGrabScreenPos(UnityObjectToClipPos(float4(0, 0, 0, 1)));
                o.local = v.vertex.xy;
                return o;
            }

            fixed4 frag(v2f i) : SV_Target
            {
                float2 uv = i.grab.xy / i.grab.w;
                float2 centre = i.centre.xy / i.centre.w;
                // 0 at the quad's centre, 1 at its edge and beyond.
                float edge = saturate(length(i.local) * 2.0);
                float bend = _Ring * (1.0 - edge);
                return tex2D(_HMGBoltLensGrab, uv + (centre - uv) * bend);
            }
            ENDCG
        }
    }
}
