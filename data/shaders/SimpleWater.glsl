### shader vertex
#version 120

varying vec4 color;
varying vec2 uv;

void main()
{
    color = gl_Color;
    uv = gl_MultiTexCoord0.xy;
    gl_Position = gl_ModelViewProjectionMatrix * gl_Vertex;
}

### shader fragment
#version 120

uniform float time;
uniform float timeM;
uniform sampler2D noise;

varying vec4 color;
varying vec2 uv;

void main()
{
    // The noise scrolls with timeM (time modulo 10) and varies the brightness slightly.
    float n = texture2D(noise, uv + vec2(timeM * 0.1, timeM * 0.05)).r;
    float brightness = 0.9 + 0.2 * n;
    gl_FragColor = vec4(color.rgb * brightness, color.a);
}
