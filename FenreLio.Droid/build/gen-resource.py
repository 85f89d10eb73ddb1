#!/usr/bin/env python3
"""Builds Resource.designer.cs (class FenreLio.Droid.Resource) from Resources/ and the manifest with
Debian's aapt, as the Xamarin.Android build does: aapt gets lower-cased copies of the file resources,
its R.java is turned into C# with the file names the code uses.

usage: gen-resource.py RESOURCES_DIR MANIFEST WORK_DIR OUTPUT_CS [NAMESPACE]
needs: apt-get install -y aapt android-framework-res
"""
import glob, os, re, shutil, subprocess, sys

FILE_TYPES = {'anim', 'animator', 'color', 'drawable', 'font', 'interpolator', 'layout', 'menu', 'mipmap', 'raw',
              'transition', 'xml'}
CLASSES = {'anim': 'Animation', 'animator': 'Animator', 'array': 'Array', 'attr': 'Attribute', 'bool': 'Boolean',
           'color': 'Color', 'dimen': 'Dimension', 'drawable': 'Drawable', 'font': 'Font', 'fraction': 'Fraction',
           'id': 'Id', 'integer': 'Integer', 'interpolator': 'Interpolator', 'layout': 'Layout', 'menu': 'Menu',
           'mipmap': 'Mipmap', 'plurals': 'Plurals', 'raw': 'Raw', 'string': 'String', 'style': 'Style',
           'styleable': 'Styleable', 'transition': 'Transition', 'xml': 'Xml'}
KEYWORDS = set('abstract as base bool break byte case catch char checked class const continue decimal default delegate '
               'do double else enum event explicit extern false finally fixed float for foreach goto if implicit in int '
               'interface internal is lock long namespace new null object operator out override params private '
               'protected public readonly ref return sbyte sealed short sizeof stackalloc static string struct switch '
               'this throw true try typeof uint ulong unchecked unsafe ushort using virtual void volatile while'.split())
FRAMEWORK = ['/usr/share/android-framework-res/framework-res.apk'] + sorted(
    glob.glob('/usr/lib/android-sdk/platforms/*/android.jar'), reverse=True)
REF = re.compile(r'@(\+?)(' + '|'.join(sorted(FILE_TYPES)) + r')/([A-Za-z0-9_.]+)')
PUBLIC = re.compile(r'(<public\s+type="(\w+)"\s+name=")([A-Za-z0-9_.]+)(")')


def fail(msg):
    sys.exit('gen-resource: ' + msg)


def copy_resources(src, dst):
    """Copies src to dst with lower-case file resource names; returns {(type, lower): original}."""
    names = {}
    for d in sorted(os.listdir(src)):
        if not os.path.isdir(os.path.join(src, d)):
            continue
        rtype = d.split('-')[0]
        os.makedirs(os.path.join(dst, d))
        for f in sorted(os.listdir(os.path.join(src, d))):
            out = f
            if rtype in FILE_TYPES:
                base, ext = f.split('.', 1) if '.' in f else (f, '')
                key = (rtype, base.lower())
                if names.get(key, base) != base:
                    fail('%s/%s and %s differ only in case' % (d, f, names[key]))
                names[key] = base
                out = base.lower() + ('.' + ext if ext else '')
            shutil.copyfile(os.path.join(src, d, f), os.path.join(dst, d, out))
    return names


def lower_refs(path, names):
    if not path.endswith('.xml'):
        return
    with open(path, encoding='utf-8') as f:
        text = f.read()
    text = REF.sub(lambda m: '@%s%s/%s' % (m.group(1), m.group(2), m.group(3).lower()
                                           if (m.group(2), m.group(3).lower()) in names else m.group(3)), text)
    text = PUBLIC.sub(lambda m: m.group(1) + (m.group(3).lower() if (m.group(2), m.group(3).lower()) in names
                                              else m.group(3)) + m.group(4), text)
    with open(path, 'w', encoding='utf-8') as f:
        f.write(text)


def parse_r_java(path):
    """Returns [(rtype, [(name, value)])]; value is an int or a list of ints."""
    classes, cur = [], None
    with open(path, encoding='utf-8') as f:
        text = re.sub(r'/\*.*?\*/', '', f.read(), flags=re.S)
    for m in re.finditer(r'public static final class (\w+) \{|public static (?:final )?int (\w+)\s*=\s*([^;]+);|'
                         r'public static final int\[\] (\w+)\s*=\s*\{([^}]*)\};', text):
        if m.group(1) and m.group(1) != 'R':
            cur = (m.group(1), [])
            classes.append(cur)
        elif m.group(2):
            cur[1].append((m.group(2), int(m.group(3), 0)))
        elif m.group(4):
            cur[1].append((m.group(4), [int(v, 0) for v in m.group(5).replace('\n', ' ').split(',') if v.strip()]))
    return classes


def main():
    if len(sys.argv) < 5:
        fail(__doc__)
    res, manifest, work, output = sys.argv[1:5]
    namespace = sys.argv[5] if len(sys.argv) > 5 else 'FenreLio.Droid'
    aapt = shutil.which('aapt')
    framework = next((p for p in FRAMEWORK if os.path.exists(p)), None)
    if not aapt or not framework:
        fail('aapt and the Android framework resources are needed: apt-get install -y aapt android-framework-res')
    shutil.rmtree(work, ignore_errors=True)
    names = copy_resources(res, os.path.join(work, 'res'))
    shutil.copyfile(manifest, os.path.join(work, 'AndroidManifest.xml'))
    for root, _, files in os.walk(work):
        for f in files:
            lower_refs(os.path.join(root, f), names)
    gen = os.path.join(work, 'gen')
    os.makedirs(gen)
    cmd = [aapt, 'package', '-f', '-m', '-J', gen, '-M', os.path.join(work, 'AndroidManifest.xml'),
           '-S', os.path.join(work, 'res'), '-I', framework]
    run = subprocess.run(cmd, stdout=subprocess.PIPE, stderr=subprocess.STDOUT, universal_newlines=True)
    if run.returncode != 0:
        fail('aapt failed:\n' + run.stdout)
    r_java = glob.glob(os.path.join(gen, '**', 'R.java'), recursive=True)
    if len(r_java) != 1:
        fail('aapt wrote no R.java')

    out = ['// <auto-generated>', '// Built by build/gen-resource.py from Resources/ with aapt. Do not edit.',
           '// </auto-generated>', 'namespace ' + namespace, '{', '\tpublic partial class Resource', '\t{']
    for rtype, fields in parse_r_java(r_java[0]):
        out += ['\t\tpublic partial class ' + CLASSES.get(rtype, rtype.capitalize()), '\t\t{']
        for name, value in fields:
            name = names.get((rtype, name), name)
            name = '@' + name if name in KEYWORDS else name
            if isinstance(value, list):
                out.append('\t\t\tpublic static int[] %s = new int[] { %s };'
                           % (name, ', '.join('0x%08x' % v for v in value)))
            else:
                out.append('\t\t\tpublic const int %s = %s;' % (name, '0x%08x' % value if value > 0xffff else value))
        out += ['\t\t}', '']
    out[-1:] = ['\t}', '}', '']
    os.makedirs(os.path.dirname(os.path.abspath(output)), exist_ok=True)
    with open(output, 'w', encoding='utf-8') as f:
        f.write('\n'.join(out))


if __name__ == '__main__':
    main()
