### shader vertex
#version 120

varying vec2 uv;

void main()
{
    uv = gl_MultiTexCoord0.xy;
    gl_Position = gl_ModelViewProjectionMatrix * gl_Vertex;
}

### shader fragment
#version 120

// Camera pitch mapped to 0..1; 0.5 looks level, higher looks up.
uniform float yaw;
uniform vec4 skyTop;
uniform vec4 skyBottom;

varying vec2 uv;

void main()
{
    // uv.y runs from 0 at the top of the screen to 1 at the bottom. The horizon sits in the
    // middle when level and moves down as the camera looks up, showing more of skyTop.
    float horizon = clamp(yaw, 0.001, 1.0);
    float t = clamp(uv.y / horizon, 0.0, 1.0);
    gl_FragColor = vec4(mix(skyTop.rgb, skyBottom.rgb, t), 1.0);
}
