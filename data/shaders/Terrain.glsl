### shader vertex
#version 120

varying vec3 normal;
varying vec2 uv;

void main()
{
    // Object-space normal: lightDir is given in object space too, since the modelview
    // matrix also holds the camera.
    normal = gl_Normal;
    uv = gl_MultiTexCoord0.xy;
    gl_Position = gl_ModelViewProjectionMatrix * gl_Vertex;
}

### shader fragment
#version 120

uniform vec3 lightDir;
uniform float lightIntensity;
uniform sampler2D texFilter;
uniform sampler2D tex;

varying vec3 normal;
varying vec2 uv;

void main()
{
    vec3 n = normalize(normal);
    vec3 light = normalize(lightDir);
    vec3 colour = texture2D(tex, uv).rgb;
    vec3 filterColour = texture2D(texFilter, uv * 16.0).rgb;
    float shade = (1.0 - lightIntensity) + lightIntensity * max(dot(n, light), 0.0);
    gl_FragColor = vec4(colour * filterColour * shade, 1.0);
}
