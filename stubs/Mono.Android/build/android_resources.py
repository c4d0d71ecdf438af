#!/usr/bin/env python3
# Stands in for Xamarin.Android's resource build (called by AndroidResources.targets):
# copies Resources/** into <work>/res with lower-case file names (and lower-cases the references
# to those files inside the XML), copies the manifest, runs aapt to make R.java, and turns R.java
# into the C# class Resource with the names as the code spells them (file names get their case back).
# Usage: android_resources.py <project dir> <work dir> <aapt> <framework-res.apk> <namespace> <out .cs>
import os, re, shutil, subprocess, sys

proj, work, aapt, framework, ns, out = sys.argv[1:7]
src = os.path.join(proj, 'Resources')
classes = {'layout': 'Layout', 'id': 'Id', 'drawable': 'Drawable', 'anim': 'Animation', 'color': 'Color',
           'style': 'Style', 'dimen': 'Dimension', 'string': 'String', 'attr': 'Attribute'}

# original file names per resource type: lower-case name -> name
original = {}
for folder in sorted(os.listdir(src)):
    if folder.startswith('values'):
        continue
    names = original.setdefault(folder.split('-')[0], {})
    for f in sorted(os.listdir(os.path.join(src, folder))):
        stem = f.split('.')[0]
        if names.get(stem.lower(), stem) != stem:
            sys.exit('error: %s/%s and %s differ only in case' % (folder, f, names[stem.lower()]))
        names[stem.lower()] = stem

def lower_refs(m):
    kind, name = m.group(2), m.group(3)
    return m.group(1) + kind + '/' + (name.lower() if name.lower() in original.get(kind, {}) else name)

shutil.rmtree(work, ignore_errors=True)
for folder in sorted(os.listdir(src)):
    os.makedirs(os.path.join(work, 'res', folder))
    for f in sorted(os.listdir(os.path.join(src, folder))):
        dest = os.path.join(work, 'res', folder, f if folder.startswith('values') else f.lower())
        if f.endswith('.xml'):
            text = open(os.path.join(src, folder, f), encoding='utf-8').read()
            open(dest, 'w', encoding='utf-8').write(re.sub(r'(@\+?)(\w+)/(\w+)', lower_refs, text))
        else:
            shutil.copyfile(os.path.join(src, folder, f), dest)
shutil.copyfile(os.path.join(proj, 'AndroidManifest.xml'), os.path.join(work, 'AndroidManifest.xml'))
gen = os.path.join(work, 'gen')
os.makedirs(gen)
rc = subprocess.call([aapt, 'package', '-f', '-m', '-J', gen, '-M', os.path.join(work, 'AndroidManifest.xml'),
                      '-S', os.path.join(work, 'res'), '-I', framework])
if rc != 0:
    sys.exit('error: aapt failed (%d)' % rc)
rjava = [os.path.join(d, 'R.java') for d, _, fs in os.walk(gen) if 'R.java' in fs][0]

lines = ['// Generated from aapt\'s R.java by stubs/Mono.Android/build/android_resources.py. Do not edit.',
         'namespace ' + ns, '{', '\tpublic partial class Resource', '\t{']
for kind, body in re.findall(r'public static final class (\w+) \{(.*?)\n    \}', open(rjava).read(), re.S):
    consts = re.findall(r'public static final int (\w+)=(0x[0-9a-f]+);', body)
    lines += ['\t\tpublic partial class ' + classes.get(kind, kind[0].upper() + kind[1:]), '\t\t{']
    names = original.get(kind, {})
    lines += ['\t\t\tpublic const int %s = %s;' % (names.get(n, n), v) for n, v in consts]
    lines += ['\t\t}']
lines += ['\t}', '}', '']
open(out, 'w').write('\n'.join(lines))
